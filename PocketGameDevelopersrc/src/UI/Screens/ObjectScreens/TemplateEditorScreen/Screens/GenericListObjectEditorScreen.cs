/*
 * Draws one property row for the object editor: a button showing the property's friendly name
 * beside an animated sprite preview on a light grey backing. Clicks on the button are raised again
 * through objectReferencePropertyClicked with the original sender and arguments, so the owner
 * decides what the click does. The text is bound to the data context's PropertyFriendlyName and
 * the preview to its SpriteAnimationValue. Separately, InitializeProperties registers the
 * control's own SpriteAnimationToPlay and LoadedGameEngine properties under public names.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;


namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class GenericListObjectEditorScreen : UIControl
    {
        #region SpriteAnimationToPlay Property

        /// <summary>
        /// This is the public name under which SpriteAnimationToPlay is registered, so it can serve
        /// as a binding target.
        /// </summary>
        public const string PropertyNameSpriteAnimationToPlay = "ObjectEditorPanel_Animation";
        PropertyMetadata<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayMetadata;
        Property<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayProperty;

        /// <summary>
        /// Both property accessors read backing Property objects that stay null until
        /// InitializeProperties has run.
        /// </summary>
        public ObjectHandle<SpriteAnimation> SpriteAnimationToPlay { get => SpriteAnimationToPlayProperty.Value; set => SpriteAnimationToPlayProperty.Value = value; }

        #endregion

        #region LoadedGameEngine Property

        public const string PropertyNameLoadedGameEngine = "ObjectEditorPanel_LoadedGameEngine";
        PropertyMetadata<ISystemProvider> LoadedGameEngineMetadata;
        Property<ISystemProvider> LoadedGameEngineProperty;
        public ISystemProvider LoadedGameEngine { get => LoadedGameEngineProperty.Value; set => LoadedGameEngineProperty.Value = value; }

        #endregion

        DataBinding animationBinding;
        DataBinding loadedGameBinding;

        public event EventHandler objectReferencePropertyClicked;

        public GenericListObjectEditorScreen(ISystemProvider systemProvider) : base(systemProvider)
        {



            InitializeUI();
        }

        void InitializeUI()
        {
            UIStyleVariant = 1;



            Button RootButton = new Button(systemProvider);
            RootButton.ButtonClicked += RootButton_ButtonClicked;
            RootButton.UIStyleVariant = 0;

            AddChild(RootButton);

            TextBlock DisplayText = new TextBlock(systemProvider);
            DisplayText.Width = 0.65f;
            // The text runs from 0.35 to 1.0 of the row, to the right of the 0.05 to 0.30 backing.
            DisplayText.X = 0.35f;
            DisplayText.Y = 0.2f;
            DisplayText.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            DisplayText.UIStyleVariant = 0;

            RootButton.AddChild(DisplayText);

            // This plain control is a light grey backing spanning 0.05 to 0.30. It is added before
            // the preview, which covers 0.05 to 0.25 of the same area.
            UIControl Background = new UIControl(systemProvider);
            Background.UIStyleVariant = 1;
            Background.BackgroundSkinColor = new Color(230, 230, 230);
            Background.X = 0.05f;
            Background.Width = 0.25f;
            RootButton.AddChild(Background);

            SpriteAnimationAnimatedImagePanel AnimatedSpriteImage = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            AnimatedSpriteImage.UIStyleVariant = 0;



            // The preview binds to the data context's SpriteAnimationValue, not to this control's
            // SpriteAnimationToPlay property.
            AnimatedSpriteImage.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "SpriteAnimationValue", systemProvider));

            AnimatedSpriteImage.X = 0.05f;
            AnimatedSpriteImage.Width = 0.2f;
            AnimatedSpriteImage.Height = 0.9f;
            AnimatedSpriteImage.Y = 0.1f;
            RootButton.AddChild(AnimatedSpriteImage);




        }

        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The null-conditional call makes a click do nothing when no handler is subscribed.
            objectReferencePropertyClicked?.Invoke(sender, e);
        }

        public override void InitializeProperties()
        {
            // The base call runs first. Then both properties are created and their Property
            // objects are cached for the accessors above.
            base.InitializeProperties();

            SpriteAnimationToPlayMetadata = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpriteAnimationToPlay, "category", "description", true, string.Empty, null);
            SpriteAnimationToPlayProperty = GetProperty(SpriteAnimationToPlayMetadata, false);

            LoadedGameEngineMetadata = CreateProperty<ISystemProvider>(PropertyNameLoadedGameEngine, "category", "description", true, string.Empty, null);
            LoadedGameEngineProperty = GetProperty(LoadedGameEngineMetadata, false);
        }
    }
}

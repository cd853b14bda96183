/*
 * Builds a row that shows the sprite animation chosen for a property. The row is a root button 0.6
 * wide holding a name label and a grey box that contains an animated preview. The preview is bound
 * straight to this panel's own SpriteAnimationToPlay property instead of to a data-context path,
 * so assigning that property changes what plays. The label still reads PropertyFriendlyName
 * through a path binding. Clicks on the root button are forwarded through
 * AnimationPropertyClicked.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI.Widgets;
using System;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class SpriteAnimationPropertyEditorPanel : UIControl
    {
        #region Events
        /// <summary>
        /// Raised from the root button's click with its sender and arguments, and only when a
        /// handler is attached.
        /// </summary>
        public event EventHandler AnimationPropertyClicked;
        #endregion
        #region Properties
        /// <summary>
        /// Uses its own key, different from the object panels' keys, so bindings that name those
        /// keys do not reach this panel.
        /// </summary>
        public const string PropertyNameSpriteAnimationToPlay = "SpriteAnimationEditorPanel_Animation";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayMetadata;
        private Property<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayProperty;
        public ObjectHandle<SpriteAnimation> SpriteAnimationToPlay
        {
            get { return SpriteAnimationToPlayProperty.Value; }
            set { SpriteAnimationToPlayProperty.Value = value; }
        }

        public const string PropertyNameLoadedGameEngine = "SpriteAnimationEditorPanel_LoadedGameEngine";
        private PropertyMetadata<ISystemProvider> LoadedGameEngineMetadata;
        private Property<ISystemProvider> LoadedGameEngineProperty;
        public ISystemProvider LoadedGameEngine
        {
            get { return LoadedGameEngineProperty.Value; }
            set { LoadedGameEngineProperty.Value = value; }
        }
        #endregion


        /// <summary>
        /// The explicit link from this panel's animation property to the preview, created and bound
        /// in InitializeUI.
        /// </summary>
        private DataBinding animationBinding = null;

        public SpriteAnimationPropertyEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            var el = new Button(systemProvider);
            el.ButtonClicked += RootButton_ButtonClicked;
            el.UIStyleVariant = 0;
            // The root button spans 0.6 of the row, and the children below are positioned within
            // it.
            el.Width = 0.6f;
            this.AddChild(el);

            var tbElt = new TextBlock(systemProvider);
            // The label begins halfway across, to the right of the grey box, which covers 0.05 to
            // 0.45 of the button.
            tbElt.Width = 0.7f;
            tbElt.X = 0.5f;
            tbElt.Y = 0.2f;
            tbElt.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            tbElt.UIStyleVariant = 0;
            el.AddChild(tbElt);

            var te = new UIControl(systemProvider);
            te.UIStyleVariant = 1;
            te.BackgroundSkinColor = new Color(230, 230, 230);
            te.Width = 0.4f;
            te.X = 0.05f;
            el.AddChild(te);
            // The preview is added to the grey box and not to the button, so it is laid out inside
            // the box.
            var ti = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            ti.UIStyleVariant = 0;
            // This binding names this instance and the key explicitly, so the preview follows
            // SpriteAnimationToPlay with no data context; Bind then activates it.
            animationBinding = new DataBinding(ti, "SpriteAnimationAnimatedImagePanel_Animation", this, SpriteAnimationPropertyEditorPanel.PropertyNameSpriteAnimationToPlay, systemProvider);
            animationBinding.Bind();
            te.AddChild(ti);
        }

        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Forwards the root button's sender and arguments unchanged.
            if (AnimationPropertyClicked != null)
                AnimationPropertyClicked(sender, e);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Metadata comes first because GetProperty needs it to return the instance property
            // behind the public wrappers.
            SpriteAnimationToPlayMetadata = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpriteAnimationToPlay, "category", "description", true, string.Empty, null);
            SpriteAnimationToPlayProperty = GetProperty(SpriteAnimationToPlayMetadata, false);
            LoadedGameEngineMetadata = CreateProperty<ISystemProvider>(PropertyNameLoadedGameEngine, "category", "description", true, string.Empty, null);
            LoadedGameEngineProperty = GetProperty(LoadedGameEngineMetadata, false);
        }
    }
}

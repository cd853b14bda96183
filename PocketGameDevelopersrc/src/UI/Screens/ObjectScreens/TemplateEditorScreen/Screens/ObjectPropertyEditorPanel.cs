/*
 * Builds a property row from two independent buttons. A grey button on the left holds an animated
 * sprite preview, and a button on the right holds the property's friendly-name label. A click on
 * the preview button is forwarded through objectReferencePropertyClicked. A click on the label
 * opens a popup showing the property's tooltip, which is read from the label button's data context
 * as an EditablePropertyModel. The preview and label bind by path to that data context. The
 * animation and engine properties reuse the registration keys of MultiObjectPropertyEditorPanel.
 */
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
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
    public class ObjectPropertyEditorPanel : UIControl
    {
        #region Events
        /// <summary>
        /// Raised only by the preview button; the label button opens the tooltip popup instead.
        /// </summary>
        public event EventHandler objectReferencePropertyClicked;
        #endregion
        #region Properties
        /// <summary>
        /// Shares its key string with MultiObjectPropertyEditorPanel, so bindings that name it work
        /// on either panel.
        /// </summary>
        public const string PropertyNameSpriteAnimationToPlay = "ObjectPropertyEditorPanel_Animation";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayMetadata;
        private Property<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayProperty;
        public ObjectHandle<SpriteAnimation> SpriteAnimationToPlay
        {
            get { return SpriteAnimationToPlayProperty.Value; }
            set { SpriteAnimationToPlayProperty.Value = value; }
        }

        public const string PropertyNameLoadedGameEngine = "ObjectPropertyEditorPanel_LoadedGameEngine";
        private PropertyMetadata<ISystemProvider> LoadedGameEngineMetadata;
        private Property<ISystemProvider> LoadedGameEngineProperty;
        /// <summary>
        /// Like SpriteAnimationToPlay, this needs InitializeProperties to have set the backing
        /// property before it is used.
        /// </summary>
        public ISystemProvider LoadedGameEngine
        {
            get { return LoadedGameEngineProperty.Value; }
            set { LoadedGameEngineProperty.Value = value; }
        }
        #endregion


        private DataBinding animationBinding = null;
        private DataBinding loadedGameBinding = null;

        public ObjectPropertyEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            UIStyleVariant = 1;
            var el = new Button(systemProvider);
            el.UIStyleVariant = 1;
            // The preview button is itself the grey backdrop, spanning 0.05 to 0.30 of the row.
            el.BackgroundSkinColor = new Color(230, 230, 230);
            el.Width = 0.25f;
            el.X = 0.05f;
            el.ButtonClicked += RootButton_ButtonClicked;
            this.AddChild(el);

            // The label is created here but added to its own button below, so it is laid out
            // inside that button and not inside the row.
            var tbElt = new TextBlock(systemProvider);
            tbElt.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            tbElt.UIStyleVariant = 0;

            var txtBlockButton = new Button(systemProvider);
            txtBlockButton.ButtonClicked += ToopTipButton_ButtonClicked;
            // The label button spans 0.35 to 1.0 across, which keeps it clear of the preview
            // button at 0.05 to 0.30.
            txtBlockButton.Width = 0.65f;
            txtBlockButton.X = 0.35f;
            txtBlockButton.Y = 0.2f;
            txtBlockButton.AddChild(tbElt);
            this.AddChild(txtBlockButton);

            var te = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            te.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "SpriteAnimationValue", systemProvider));
            te.AddBinding(new DataBinding("UIIsVisible", "HasValue", systemProvider));
            te.X = 0.05f;
            // The preview sits inside the preview button, so 0.9 wide means 90% of the button's
            // 0.25, about 0.225 of the row.
            te.Width = 0.9f;
            te.Height = 0.9f;
            te.Y = 0.1f;
            el.AddChild(te);
        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The sender is the label button. Its data context is cast with no type check, so it
            // must be an EditablePropertyModel.
            Button btn = (Button)sender;
            EditablePropertyModel editVm = (EditablePropertyModel)btn.DataContext;

            // The popup is built around the tooltip text taken from the model.
            GenericPopupWindow popup = new GenericPopupWindow(editVm.PropertyToolTip, "jordan", systemProvider);
            // Opens the popup as its own screen through the shared ScreenManager instance.
            ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, null);
        }

        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Forwards the preview button's sender and arguments unchanged, and only when a
            // handler is attached.
            if (objectReferencePropertyClicked != null)
                objectReferencePropertyClicked(sender, e);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Metadata must exist before GetProperty can return the instance property that the
            // wrappers read and write.
            SpriteAnimationToPlayMetadata = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpriteAnimationToPlay, "category", "description", true, string.Empty, null);
            SpriteAnimationToPlayProperty = GetProperty(SpriteAnimationToPlayMetadata, false);
            LoadedGameEngineMetadata = CreateProperty<ISystemProvider>(PropertyNameLoadedGameEngine, "category", "description", true, string.Empty, null);
            LoadedGameEngineProperty = GetProperty(LoadedGameEngineMetadata, false);
        }
    }
}

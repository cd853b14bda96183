/*
 * Builds a clickable row for a property that refers to another object. The row is a root button
 * holding a name label, a grey backdrop and an animated sprite preview. The label and preview bind
 * by path to PropertyFriendlyName, SpriteAnimationValue and HasValue on whatever data context the
 * row is given, so the host must supply a context with those members. Clicks on the root button
 * are passed on unchanged through objectReferencePropertyClicked, and the host decides what to
 * open.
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
    public class MultiObjectPropertyEditorPanel : UIControl
    {
        #region Events
        /// <summary>
        /// Raised from the root button's click with that button's sender and arguments; nothing is
        /// raised when no handler is attached.
        /// </summary>
        public event EventHandler objectReferencePropertyClicked;
        #endregion
        #region Properties
        /// <summary>
        /// The same key string as ObjectPropertyEditorPanel uses, so a binding that names this key
        /// reaches either panel.
        /// </summary>
        public const string PropertyNameSpriteAnimationToPlay = "ObjectPropertyEditorPanel_Animation";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayMetadata;
        private Property<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayProperty;
        /// <summary>
        /// Reads and writes go through the property fetched in InitializeProperties; until that has
        /// run the backing field is null.
        /// </summary>
        public ObjectHandle<SpriteAnimation> SpriteAnimationToPlay
        {
            get { return SpriteAnimationToPlayProperty.Value; }
            set { SpriteAnimationToPlayProperty.Value = value; }
        }

        public const string PropertyNameLoadedGameEngine = "ObjectPropertyEditorPanel_LoadedGameEngine";
        private PropertyMetadata<ISystemProvider> LoadedGameEngineMetadata;
        private Property<ISystemProvider> LoadedGameEngineProperty;
        public ISystemProvider LoadedGameEngine
        {
            get { return LoadedGameEngineProperty.Value; }
            set { LoadedGameEngineProperty.Value = value; }
        }
        #endregion


        private DataBinding animationBinding = null;
        private DataBinding loadedGameBinding = null;

        public MultiObjectPropertyEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            // The panel itself uses style variant 1, while the root button, label and preview use
            // variant 0.
            UIStyleVariant = 1;
            var el = new Button(systemProvider);
            el.ButtonClicked += RootButton_ButtonClicked;
            el.UIStyleVariant = 0;
            this.AddChild(el);

            var tbElt = new TextBlock(systemProvider);
            // Positions and sizes are fractions of the parent. The label covers 0.35 to 1.0
            // across, which leaves the left third for the preview.
            tbElt.Width = 0.65f;
            tbElt.X = 0.35f;
            tbElt.Y = 0.2f;
            tbElt.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            tbElt.UIStyleVariant = 0;
            el.AddChild(tbElt);

            // The grey backdrop spans 0.05 to 0.30 across and the preview spans 0.05 to 0.25, so
            // the backdrop shows 0.05 beyond the preview's right edge.
            var te = new UIControl(systemProvider);
            te.UIStyleVariant = 1;
            te.BackgroundSkinColor = new Color(230, 230, 230);
            te.Width = 0.25f;
            te.X = 0.05f;
            el.AddChild(te);
            var ti = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            ti.UIStyleVariant = 0;
            ti.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "SpriteAnimationValue", systemProvider));
            // Hides the preview whenever the context's HasValue is false, so an empty reference
            // shows only the label and the backdrop.
            ti.AddBinding(new DataBinding("UIIsVisible", "HasValue", systemProvider));
            ti.X = 0.05f;
            ti.Width = 0.2f;
            // A height of 0.9 at Y 0.1 reaches exactly to the bottom edge, since 0.1 + 0.9 = 1.0.
            ti.Height = 0.9f;
            ti.Y = 0.1f;
            el.AddChild(ti);
        }

        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The sender and arguments are forwarded as they arrive, so handlers can read the
            // clicked button's own data context.
            if (objectReferencePropertyClicked != null)
                objectReferencePropertyClicked(sender, e);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Metadata is created first because GetProperty needs it to fetch the per-instance
            // property that the public wrappers use.
            SpriteAnimationToPlayMetadata = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpriteAnimationToPlay, "category", "description", true, string.Empty, null);
            SpriteAnimationToPlayProperty = GetProperty(SpriteAnimationToPlayMetadata, false);
            LoadedGameEngineMetadata = CreateProperty<ISystemProvider>(PropertyNameLoadedGameEngine, "category", "description", true, string.Empty, null);
            LoadedGameEngineProperty = GetProperty(LoadedGameEngineMetadata, false);
        }
    }
}

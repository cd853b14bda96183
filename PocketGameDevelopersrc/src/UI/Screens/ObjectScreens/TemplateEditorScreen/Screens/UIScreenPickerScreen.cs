/*
 * Shows a scrollable grid of screens for the user to pick one. The flow panel binds its items to
 * "UIScreens" and uses this class as its item template, so ConstructForData builds one button per
 * screen. TransitionedToWithIntent stores the incoming intent. A button click fills that intent
 * with the chosen scene id and transitions back with it.
 */
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class UIScreenPickerScreen : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Set only by TransitionedToWithIntent. The click handler writes into it, so the screen
        /// must be entered through that transition before any tile is clicked.
        /// </summary>
        private TransitionIntent sourceIntent;

        private FlowPanel containerFlow;
        private ContextMenuPanel contextMenu;

        public UIScreenPickerScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            ConstructUI();
        }

        private void ConstructUI()
        {
            this.UIStyleVariant = 1;

            this.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(230, 230, 230);

            TextBlock title = new TextBlock(systemProvider);
            title.Text = "Pick a Screen";
            title.X = 0.4f;
            title.Y = 0.01f;
            title.Height = 0.15f;
            title.TextHorizontalJustification = HorizontalAlignment.SnapLeft;
            title.TextVerticalJustfication = VerticalAlignment.SnapTop;
            title.AllowWordWrap = true;
            AddChild(title);

            ScrollPanel container = new ScrollPanel(systemProvider);
            container.VerticalScrollEnabled = true;
            container.Height = 0.8f;
            container.Y = 0.1f;
            container.Padding = new Microsoft.Xna.Framework.Vector4(0.045f, 0.05f, 0, 0);
            AddChild(container);

            FlowPanel flow = new FlowPanel(systemProvider);
            flow.HeightType = DimensionType.Absolute;
            flow.VerticalFlowSpacing = 0.01f;
            flow.HorizontalFlowSpacing = 0.01f;
            // Binds ItemsSource to "UIScreens". Because ItemsSourceTemplate is this screen,
            // ConstructForData is called for each item.
            flow.AddBinding(new DataBinding("ItemsSource", "UIScreens", systemProvider));
            flow.ItemsSourceTemplate = this;
            container.AddChild(flow);

            ExitButton closeButton = new ExitButton(systemProvider);
            AddChild(closeButton);
        }

        /// <summary>
        /// Casts dataContext straight to UIScreenMetaDataBL, so any other item type throws
        /// InvalidCastException. The click handler later reads the button's DataContext back as the
        /// same type.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button rootButton = new Button(systemProvider);
            UIScreenMetaDataBL screenData = (UIScreenMetaDataBL)dataContext;

            ImagePanel image = new ImagePanel(systemProvider);
            image.AddBinding(new DataBinding("UIImagePanelImage", "SceneIconTexture", systemProvider));
            image.AddBinding(new DataBinding("UIImageSource", "SceneIconTextureSource", systemProvider));
            image.Width = 0.9f;
            image.X = 0.05f;
            image.Height = 0.8f;
            image.Y = 0;
            rootButton.AddChild(image);

            TextBlock title = new TextBlock(systemProvider);
            title.AddBinding(new DataBinding("UITextBlockText", "SceneFriendlyName", systemProvider));
            title.TextVerticalJustfication = VerticalAlignment.Middle;
            title.TextHorizontalJustification = HorizontalAlignment.SnapLeft;
            rootButton.AddChild(title);

            // Two tiles of 0.475 plus one 0.01 horizontal spacing come to 0.96 in the same units.
            rootButton.Width = 0.475f;
            rootButton.Height = 0.4f;
            rootButton.UIStyleVariant = 3;
            rootButton.ButtonClicked += RootButton_ButtonClicked;
            return rootButton;
        }

        private void RootButton_ButtonClicked(object? sender, ScreenLocationClickedArgs e)
        {
            Button current = (Button)sender; // safe.

            UIScreenMetaDataBL data = (UIScreenMetaDataBL)current.DataContext; // Also safe.

            // The intent is marked accepted with the chosen SceneId as its result value before
            // TransitionBackReturningIntent hands it back.
            sourceIntent.IntentResult = TransitionIntentResult.Accepted;
            sourceIntent.ResultValue = data.SceneId;

            
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }


        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Runs the base handling first, then keeps the intent for the click handler.
            base.TransitionedToWithIntent(intent, screenManager);

            sourceIntent = intent;
        }
    }
}

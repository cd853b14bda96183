/*
 * Builds a scrollable settings page for one game, showing its icon, its name, the developer name
 * and the export path, with export and share buttons. Only the three-argument constructor builds
 * anything. It nests rows inside a vertical stack inside a scroll panel. Most content comes from
 * data bindings that name properties by string (`GameIconTexture`, `TruncatedGameName`,
 * `ExportPath`). Button behaviour comes from event bindings that name handlers by string. The
 * class declares no handler methods of its own, so the result of a tap depends on whatever those
 * names resolve to.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using PocketGameDeveloper.src.UI.Screens.Components;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.Binding;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class LevelSettingsScreen : UIControl
    {
        /// <summary>
        /// Supplies `profileModel` and `existingGame`, which are used as data contexts for the
        /// widgets below.
        /// </summary>
        private LevelSettingsModel model;
        private LevelEditorVM model_editor;
        private IAssetCacheSystem assetCache;
        private IFileSystemAccessor fileSystem;
        private bool updateLoopPoop;

        private string DeveloperName = "Someone who didn't fill out the name.";

        /// <summary>
        /// Creates an empty control; no children are added on this path.
        /// </summary>
        public LevelSettingsScreen(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        public LevelSettingsScreen(LevelSettingsModel model, LevelEditorVM level_model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.model_editor = level_model;

            // Needed later by the share icon load near the end of the constructor.
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl baseControl = new UIControl(systemProvider);
            baseControl.UIStyleVariant = 1;
            AddChild(baseControl);

            ProfileBarModel profileModel = model.profileModel;

            ExitButton exitButton = new ExitButton(systemProvider);
            baseControl.AddChild(exitButton);

            // Only vertical scrolling is enabled, and the content is offset 0.05 from the left.
            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.X = 0.05f;
            baseControl.AddChild(scrollPanel);

            StackPanel stackPanel = new StackPanel(systemProvider);
            stackPanel.Direction = StackPanelDirection.Vertical;
            stackPanel.StackSpacing = 0.05f;
            // Auto-sizing lets the stack grow with its rows, so the scroll panel can scroll when
            // the content is taller than the view.
            stackPanel.HeightType = DimensionType.AutoSize;
            scrollPanel.AddChild(stackPanel);

            TextBlock setingsHeader = new TextBlock(systemProvider);
            setingsHeader.Text = "Game Settings";
            setingsHeader.Width = 1f;
            setingsHeader.Height = 0.1f;
            setingsHeader.TextHorizontalJustification = HorizontalAlignment.Center;
            stackPanel.AddChild(setingsHeader);

            StackPanel keyMetadataPanel = new StackPanel(systemProvider);
            keyMetadataPanel.Direction = StackPanelDirection.Horizontal;
            keyMetadataPanel.StackSpacing = 0.02f;
            // The metadata row holds three columns of width 0.3 with two 0.02 gaps, 0.94 in total.
            keyMetadataPanel.Height = 0.4f;
            stackPanel.AddChild(keyMetadataPanel);

            StackPanel gameIconStack = new StackPanel(systemProvider);
            gameIconStack.Direction = StackPanelDirection.Vertical;
            gameIconStack.Width = 0.3f;
            keyMetadataPanel.AddChild(gameIconStack);

            TextBlock gameIconLegend = new TextBlock(systemProvider);
            gameIconLegend.Text = "Game Icon";
            gameIconLegend.Height = 0.2f;
            gameIconLegend.TextHorizontalJustification = HorizontalAlignment.Center;
            gameIconStack.AddChild(gameIconLegend);

            // Context for the icon and developer-name widgets; the same object feeds both image
            // bindings.
            var existingGame = model.existingGame;

            Button gameIconButton = new Button(systemProvider);
            gameIconButton.Height = 0.8f;
            gameIconButton.UIStyleVariant = 2;
            gameIconButton.BackgroundSkinColor = PocketStyles.IndentedColor;

            // Handlers are named by plain strings, so renaming a handler is not caught by the
            // compiler and would silently unbind the button.
            gameIconButton.AddEventBinding(new SimpleEventBinding("SetGameIconButton_ButtonPressed", "ButtonPressed", systemProvider));
            gameIconButton.AddEventBinding(new SimpleEventBinding("SetGameIconButton_ButtonClicked", "ButtonClicked", systemProvider));

            gameIconStack.AddChild(gameIconButton);

            fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

            
            ImagePanel gameIcon = new ImagePanel(systemProvider);
            gameIcon.DataContext = existingGame;
            // Two bindings share one context: one supplies the displayed image and the other its
            // source.
            gameIcon.AddBinding(new DataBinding("UIImagePanelImage", "GameIconTexture", systemProvider));
            gameIcon.AddBinding(new DataBinding("UIImageSource", "GameIconSource", systemProvider));
            gameIcon.X = 0.25f;
            gameIcon.Y = 0.1f;
            gameIcon.Width = 0.8f;
            // Width is taken as 0.8 of the parent's height rather than its width, and Uniform fill
            // keeps the icon's aspect ratio inside that box.
            gameIcon.WidthType = DimensionType.AspectParentHeight;
            gameIcon.Height = 0.8f;
            gameIcon.ImageFillOptions = AspectRatioFillOptions.Uniform;
            gameIconButton.AddChild(gameIcon);


            StackPanel gameNameStack = new StackPanel(systemProvider);
            gameNameStack.Direction = StackPanelDirection.Vertical;
            gameNameStack.Width = 0.3f;
            keyMetadataPanel.AddChild(gameNameStack);

            TextBlock gameNameLegend = new TextBlock(systemProvider);
            gameNameLegend.Text = "Game name";
            gameNameLegend.Height = 0.2f;
            gameNameLegend.AllowWordWrap = false;
            gameNameLegend.TextHorizontalJustification = HorizontalAlignment.Center;
            gameNameStack.AddChild(gameNameLegend);

            Button gameName = new Button(systemProvider);
            gameName.Height = 0.8f;
            gameName.UIStyleVariant = 2;
            gameName.BackgroundSkinColor = PocketStyles.IndentedColor;
            // Tapping the name raises `ButtonClicked`, bound to a handler named `renameGame`.
            gameName.AddEventBinding(new SimpleEventBinding("renameGame", "ButtonClicked", systemProvider));
            gameNameStack.AddChild(gameName);

            TextBlock gameNameInner = new TextBlock(systemProvider);
            // No data context is assigned to this block here, so the binding resolves against
            // whatever context it gets elsewhere.
            gameNameInner.AddBinding(new DataBinding("UITextBlockText", "TruncatedGameName", systemProvider));
            gameNameInner.AllowWordWrap = true;
            gameNameInner.TextHorizontalJustification = HorizontalAlignment.Center;
            gameNameInner.TextVerticalJustfication = VerticalAlignment.Center;
            gameName.AddChild(gameNameInner);

            StackPanel devNameStack = new StackPanel(systemProvider);
            devNameStack.Direction = StackPanelDirection.Vertical;
            devNameStack.Width = 0.3f;
            keyMetadataPanel.AddChild(devNameStack);

            TextBlock devNameLegend = new TextBlock(systemProvider);
            devNameLegend.Text = "Developer name";
            devNameLegend.AllowWordWrap = false;
            devNameLegend.Height = 0.2f;
            devNameLegend.TextHorizontalJustification = HorizontalAlignment.Center;
            devNameStack.AddChild(devNameLegend);

            Button devName = new Button(systemProvider);
            devName.Height = 0.8f;
            devName.UIStyleVariant = 2;
            devName.BackgroundSkinColor = PocketStyles.IndentedColor;
            // Tapping the developer name is bound to a handler named `directToProfile`.
            devName.AddEventBinding(new SimpleEventBinding("directToProfile", "ButtonClicked", systemProvider));
            devNameStack.AddChild(devName);

            TextBlock devNameInner = new TextBlock(systemProvider);
            devNameInner.DataContext = profileModel;
            devNameInner.AddBinding(new DataBinding("UITextBlockText", "DeveloperName", systemProvider));
            devNameInner.DataContext = existingGame;
            devNameInner.AllowWordWrap = true;
            devNameInner.TextHorizontalJustification = HorizontalAlignment.Center;
            devNameInner.TextVerticalJustfication = VerticalAlignment.Center;
            devName.AddChild(devNameInner);


            TextBlock exportPath = new TextBlock(systemProvider);
            // Starts empty; the displayed text is supplied by the `ExportPath` binding added
            // below.
            exportPath.Text = "";
            exportPath.Width = 1f;
            exportPath.Height = 0.2f;
            exportPath.AddBinding(new DataBinding("UITextBlockText", "ExportPath", systemProvider));
            exportPath.AllowWordWrap = true;
            stackPanel.AddChild(exportPath);
            
            StackPanel bottomBar = new StackPanel(systemProvider);
            // Bottom bar row: spacer 0.04, gap 0.02, export 0.4, gap 0.02 and the share area 0.4,
            // 0.88 wide in all.
            bottomBar.Height = 0.3f;
            bottomBar.Direction = StackPanelDirection.Horizontal;
            bottomBar.StackSpacing = 0.02f;
            stackPanel.AddChild(bottomBar);

            UIControl spacer = new UIControl(systemProvider);
            spacer.Width = 0.04f;
            bottomBar.AddChild(spacer);
            
            Button exportButton = new Button(systemProvider);
            exportButton.Width = 0.4f;
            exportButton.Height = 1f;
            exportButton.UIStyleVariant = 3;
            exportButton.AddEventBinding(new SimpleEventBinding("ExportButton_ButtonPressed", "ButtonPressed", systemProvider));
            exportButton.AddEventBinding(new SimpleEventBinding("ExportButton_ButtonClicked", "ButtonClicked", systemProvider));
            TextBlock exportText = new TextBlock(systemProvider);
            exportText.Text = "Export Game";
            exportText.TextHorizontalJustification = HorizontalAlignment.Center;
            exportText.TextVerticalJustfication = VerticalAlignment.Center;
            exportButton.AddChild(exportText);
            bottomBar.AddChild(exportButton);

            // A plain control rather than a `Button`, so it does not react to taps itself; it
            // carries a grey "shared" label and hosts the real share button.
            UIControl dummyButton = new UIControl(systemProvider);
            dummyButton.Width = 0.4f;
            dummyButton.Height = 1f;
            dummyButton.UIStyleVariant = 1;
            dummyButton.BackgroundSkinColor = Color.LightGray;
            TextBlock dlText = new TextBlock(systemProvider);
            dlText.Text = "shared";
            dlText.TextHorizontalJustification = HorizontalAlignment.Center;
            dlText.TextVerticalJustfication = VerticalAlignment.Center;
            dlText.TextColor = Color.DarkGray;
            dummyButton.AddChild(dlText);
            bottomBar.AddChild(dummyButton);
            
            // No size is set on this button, and it is added to `dummyButton`, not to the bottom
            // bar, so its layout is relative to that control.
            Button downloadButton = new Button(systemProvider);
            downloadButton.UIStyleVariant = 3;
            downloadButton.AddEventBinding(new SimpleEventBinding("ShareButton_ButtonPressed", "ButtonPressed", systemProvider));
            downloadButton.AddEventBinding(new SimpleEventBinding("ShareButton_ButtonClicked", "ButtonClicked", systemProvider));
            TextBlock dlText1 = new TextBlock(systemProvider);
            dlText1.Text = "Share Game!";
            dlText1.TextHorizontalJustification = HorizontalAlignment.Center;
            dlText1.TextVerticalJustfication = VerticalAlignment.Center;
            downloadButton.AddChild(dlText1);
            dummyButton.AddChild(downloadButton);
            
            // Loaded by special name through the asset cache; 0.25 wide starting at 0.05, the icon
            // sits in the left part of the share button.
            ObjectHandle<SpriteImage> shareIconTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("share");
            SpriteImagePanel shareIcon = new SpriteImagePanel(shareIconTexture, systemProvider);
            shareIcon.Width = 0.25f;
            shareIcon.X = 0.05f;
            downloadButton.AddChild(shareIcon);

            // Trailing empty row of height 0.3 that adds space below the bottom bar inside the
            // scrolled content.
            UIControl bottomSpacer = new UIControl(systemProvider);
            bottomSpacer.Height = 0.3f;
            stackPanel.AddChild(bottomSpacer);
        }
    }
}

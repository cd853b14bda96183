/*
 * Builds the editor screen that lists a game's levels and UI screens and lets the user add,
 * select, rename, delete or make a scene the default. The constructor stores the shared
 * ScenePickerModel and builds the whole control tree once. Most widgets then talk to that model
 * through string-named data and event bindings, not direct calls. The scene list is a FlowPanel
 * bound to the model's Scenes, and this screen acts as its item template, so ConstructForData
 * builds one button per scene. The model and the screen both hold the same context-menu host and
 * menu, which the model positions and shows.
 */
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    /// <summary>
    /// Acts as a screen and as a template selector. The click handlers cast DataContext to
    /// ScenePickerModel, so the data context set on this control must be that model, or those casts
    /// throw.
    /// </summary>
    public class ScenePickerScreen : UIControl, IUITemplateSelector
    {
        //This guy sets up the structure for how our scenes appear in the window
        public event EventHandler scenePickerLoaded;
        /// <summary>
        /// Holds the scene tiles. It is kept as a field because its items come from the Scenes
        /// binding rather than being added by hand.
        /// </summary>
        FlowPanel containerFlow;
        /// <summary>
        /// An invisible anchor inside the scrolled content that parents the context menu. Because
        /// it scrolls with the tiles, the model's ContextMenuXPos/YPos can place the menu relative
        /// to the list.
        /// </summary>
        UIControl measurmentForContextMenu;
        Button LevelGoButton;
        Button UIGoButton;
        /// <summary>
        /// The embedded picker for UI screens. It gets the same model, and newSelectionEventHandler
        /// reaches into its own menu anchor and last pressed button.
        /// </summary>
        UIScreenEmededPickerScreen uiscreens;
        ScenePickerModel scenePickerModel;

        /// <summary>
        /// The model must be assigned before ConstructUI runs, because ConstructUI hands it to the
        /// embedded picker and writes the menu anchor and menu into it.
        /// </summary>
        public ScenePickerScreen(ScenePickerModel scenePickerModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.scenePickerModel = scenePickerModel; 
            this.ConstructUI();
        }

        private void ConstructUI()
        {

            // Sizes and positions below are fractions of the parent, so each child's X, Y, Width
            // and Height are relative to its container.
            this.UIStyleVariant = 1;
            this.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(230, 230, 230);

            // sceneLoadedSetSelectionEvent has an empty body, so raising scenePickerLoaded
            // currently changes nothing.
            scenePickerLoaded += sceneLoadedSetSelectionEvent;

            UIControl scenePickerModule = new UIControl(this.systemProvider);
            scenePickerModule.Height = .2f;
            scenePickerModule.Width = 1.1f;
            // With Width 1.1 and X -0.05 the header strip spans -0.05 to 1.05 of the screen width,
            // overhanging each side by 0.05.
            scenePickerModule.X = -.05f;
            scenePickerModule.Y = -.01f;

            scenePickerModule.UIStyleVariant = 5;

            this.AddChild(scenePickerModule);

            StackPanel scenePickerStack = new StackPanel(this.systemProvider);
            scenePickerStack.Width = .2f;
            scenePickerStack.Height = .8f;
            scenePickerStack.Y = .1f;
            scenePickerStack.X = .05f;
            scenePickerStack.StackSpacing = .025f;

            scenePickerStack.UIStyleVariant = 3;
            scenePickerStack.Direction = StackPanelDirection.Horizontal;

            scenePickerModule.AddChild(scenePickerStack);

            //Add a Scene to the Game
            Button AddItemButton = new Button(this.systemProvider);
            AddItemButton.Width = .59f;
            AddItemButton.Height = .9f;
            AddItemButton.Y = .05f;
            AddItemButton.X = .025f;
            AddItemButton.UIStyleVariant = 0;
            // Press switches the button to style variant 1. The UI-screen and UI-level click
            // handlers switch back to 3, giving press feedback.
            AddItemButton.ButtonPressed += this.HandlePressedChange;
            AddItemButton.ButtonClicked += this.AddNewSceneButton_ButtonClicked;
            scenePickerStack.AddChild(AddItemButton);

            TextBlock AddItemText = new TextBlock(this.systemProvider);
            AddItemText.Text = "New Level";
            AddItemText.Height = .9f;
            AddItemText.Width = .9f;
            AddItemText.TextHorizontalJustification = HorizontalAlignment.Center;
            AddItemText.TextVerticalJustfication = VerticalAlignment.Center;
            AddItemButton.AddChild(AddItemText);


            //Add a checkbox to determine if we keep the same level type or prompt for the option to select a new type
            Button GameTypeCheckbox = new Button(this.systemProvider);
            GameTypeCheckbox.Width = .19f;
            GameTypeCheckbox.UIStyleVariant = 5;
            // Autosize height appears to derive the height from the width, keeping the checkbox
            // square next to its label.
            GameTypeCheckbox.HeightType = DimensionType.Autosize;
            GameTypeCheckbox.Height = .19f;
            GameTypeCheckbox.Y = .2f;
            GameTypeCheckbox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.White;
            GameTypeCheckbox.ButtonClicked += GameTypeCheckbox_ButtonClicked;

            scenePickerStack.AddChild(GameTypeCheckbox);

            ObjectHandle<SpriteImage> checkmarkForCheckbox = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("default_checkmark");

            SpriteImagePanel checkmarkForCheckboxImage = new SpriteImagePanel(checkmarkForCheckbox, this.systemProvider);
            checkmarkForCheckboxImage.Width = .8f;
            checkmarkForCheckboxImage.Height = .8f;
            checkmarkForCheckboxImage.X = .1f;
            checkmarkForCheckboxImage.Y = .1f;

            // The checkmark's visibility follows the model's UseDefaultType.
            // GameTypeCheckbox_ButtonClicked flips that flag, so the mark shows and hides without
            // touching this image directly.
            checkmarkForCheckboxImage.AddBinding(new DataBinding("UIIsVisible", "UseDefaultType", this.systemProvider));

            checkmarkForCheckboxImage.ImageColor = Microsoft.Xna.Framework.Color.White;

            GameTypeCheckbox.AddChild(checkmarkForCheckboxImage);

            TextBlock GameTypeTextBlock = new TextBlock(this.systemProvider);
            GameTypeTextBlock.Text = "Keep type";
            GameTypeTextBlock.Width = 0.2f;
            GameTypeTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
            GameTypeTextBlock.AllowWordWrap = true;

            scenePickerStack.AddChild(GameTypeTextBlock);




            //Add a UI Screen to the game - Serves as our top level UI Screen
            Button AddUIScreenButton = new Button(this.systemProvider);
            AddUIScreenButton.Width = .125f;
            AddUIScreenButton.Height = .8f;
            AddUIScreenButton.Y = .1f;
            AddUIScreenButton.X = .26f;
            AddUIScreenButton.UIStyleVariant = 3;
            AddUIScreenButton.ButtonPressed += this.HandlePressedChange;
            AddUIScreenButton.ButtonClicked += this.AddNewUISceneButton_ButtonClicked;
            scenePickerModule.AddChild(AddUIScreenButton);

            TextBlock AddUIScreenButtonText = new TextBlock(this.systemProvider);
            AddUIScreenButtonText.Text = "New UI Level";
            AddUIScreenButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            AddUIScreenButtonText.TextVerticalJustfication = VerticalAlignment.Center;
            AddUIScreenButtonText.AllowWordWrap = true;
            AddUIScreenButton.AddChild(AddUIScreenButtonText);

            //Here we initilize our scene list holder
            ScrollPanel scrollpanel = new ScrollPanel(this.systemProvider);
            scrollpanel.VerticalScrollEnabled = true;
            scrollpanel.Y = .19f;
            scrollpanel.X = 0f;
            // Five rows of 0.125 each, giving 0.625 of the screen height for the scrolling scene
            // list.
            scrollpanel.Height = 5 * .125f;
            scrollpanel.Width = .775f;
            scrollpanel.Padding = new Microsoft.Xna.Framework.Vector4(.045f, .05f, 0f, 0f);

            this.AddChild(scrollpanel);

            UIControl flowPanelStack = new UIControl(this.systemProvider);

            flowPanelStack.HeightType = DimensionType.Relative;

            scrollpanel.AddChild(flowPanelStack);

            // Here we construct our flow panel and data bind it to our view model.
            containerFlow = new FlowPanel(this.systemProvider);
            containerFlow.HeightType = DimensionType.Relative;
            containerFlow.VerticalFlowSpacing = .01f;
            containerFlow.HorizontalFlowSpacing = .01f;
            // Binding ItemsSource to Scenes and using this screen as the template means every
            // entry in Scenes becomes a control built by ConstructForData. Adding a scene to the
            // model is enough to make a new tile appear.
            containerFlow.AddBinding(new DataBinding(nameof(containerFlow.ItemsSource), nameof(ScenePickerModel.Scenes), systemProvider));
            containerFlow.ItemsSourceTemplate = this;

            flowPanelStack.AddChild(containerFlow);

            // No size is set on the anchor. Only its X offset matters, because the menu's own
            // position comes from bindings set further down.
            measurmentForContextMenu = new UIControl(this.systemProvider);

            measurmentForContextMenu.X = .02f;

            flowPanelStack.AddChild(measurmentForContextMenu);


            //Here we initilize the UI Screen Grid Holder window
            uiscreens = new UIScreenEmededPickerScreen(scenePickerModel, systemProvider);

            // Added after the scroll panel, so it follows it in this screen's child list. The "New
            // UI Screen" button below goes inside this picker rather than on the screen.
            this.AddChild(uiscreens);

            //Add a UI Screen - Button
            Button AddUIChildScreenButton = new Button(this.systemProvider);
            AddUIChildScreenButton.Width = .9f;
            AddUIChildScreenButton.Height = .15f;
            AddUIChildScreenButton.Y = .01f;
            AddUIChildScreenButton.X = .05f;
            AddUIChildScreenButton.UIStyleVariant = 3;
            AddUIChildScreenButton.ButtonPressed += this.HandlePressedChange;
            AddUIChildScreenButton.ButtonClicked += this.AddNewUIScreenButton_ButtonClicked;
            uiscreens.AddChild(AddUIChildScreenButton);

            TextBlock AddUIChildScreenButtonText = new TextBlock(this.systemProvider);
            AddUIChildScreenButtonText.Text = "New UI Screen";
            AddUIChildScreenButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            AddUIChildScreenButtonText.TextVerticalJustfication = VerticalAlignment.Center;
            AddUIChildScreenButtonText.AllowWordWrap = true;
            AddUIChildScreenButton.AddChild(AddUIChildScreenButtonText);

            LevelGoButton = new Button(systemProvider);
            LevelGoButton.Y = .825f;
            LevelGoButton.X = .35f;
            LevelGoButton.Height = .15f;
            LevelGoButton.Width = .3f;
            LevelGoButton.UIStyleVariant = 3;

            // BoolNegateConverter inverts UIEditVisible. "Choose Level" shows only when it is
            // false, while "Choose UI Screen" below binds the same flag unnegated. For example,
            // UIEditVisible true shows only the UI button, and false shows only the level button,
            // in the same spot.
            DataBinding visibleBinding = new DataBinding("UIIsVisible", "UIEditVisible", systemProvider);
            visibleBinding.DataConverter = new BoolNegateConverter();

            LevelGoButton.AddBinding(visibleBinding);
            // The handler named here is found by name through the event binding, not subscribed in
            // this class. Its target must expose a member called RootButton_ButtonClicked.
            LevelGoButton.AddEventBinding(new SimpleEventBinding("RootButton_ButtonClicked", "ButtonClicked", systemProvider));

            this.AddChild(LevelGoButton);

            TextBlock LevelGoButtonText = new TextBlock(systemProvider);
            LevelGoButtonText.Text = "Choose Level";
            LevelGoButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            LevelGoButtonText.TextVerticalJustfication = VerticalAlignment.Center;
            LevelGoButton.AddChild(LevelGoButtonText);

            UIGoButton = new Button(systemProvider);
            UIGoButton.Y = .825f;
            UIGoButton.X = .35f;
            UIGoButton.Height = .15f;
            UIGoButton.Width = .3f;
            UIGoButton.UIStyleVariant = 3;

            DataBinding visibleBindingtwo = new DataBinding("UIIsVisible", "UIEditVisible", systemProvider);

            UIGoButton.AddBinding(visibleBindingtwo);
            // Same slot as LevelGoButton; the opposite visibility binding keeps the two from
            // showing together.
            UIGoButton.AddEventBinding(new SimpleEventBinding("RootUIButton_ButtonClicked", "ButtonClicked", systemProvider));

            this.AddChild(UIGoButton);

            TextBlock UIGoButtonText = new TextBlock(systemProvider);
            UIGoButtonText.Text = "Choose UI Screen";
            UIGoButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            UIGoButtonText.TextVerticalJustfication = VerticalAlignment.Center;
            UIGoButton.AddChild(UIGoButtonText);

            //Add screen tooltip button

            Button screenToolTip = new Button(this.systemProvider); //if wanting to use the button as its own graphic, add a texture to button
            screenToolTip.X = .085f;
            // With right alignment, X is read as an offset from the right edge, placing the help
            // button in the top-right corner.
            screenToolTip.HorizontalAlignment = HorizontalAlignment.Right;
            screenToolTip.Y = .01f;
            screenToolTip.Height = .15f; // do use all so that padding is correct
            screenToolTip.Width = .075f;

            screenToolTip.ButtonClicked += this.ScreenToolTipButton_ButtonClicked;



            this.AddChild(screenToolTip);

            ObjectHandle<SpriteImage> questionMarkicon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("question");

            SpriteImagePanel questionMarkImage = new SpriteImagePanel(questionMarkicon, this.systemProvider);
            questionMarkImage.X = .2f;
            questionMarkImage.Y = .2f;
            questionMarkImage.Width = .6f;
            questionMarkImage.HeightType = DimensionType.Autosize;
            questionMarkImage.Height = .6f;

            screenToolTip.AddChild(questionMarkImage);

            // One menu instance serves every tile. The model is told about it further down, and
            // its bindings move and show it for whichever scene is selected.
            Modules.ContextMenuModule.ContextMenuPanel contextMenu = new Modules.ContextMenuModule.ContextMenuPanel(systemProvider);

            //Add screen
            contextMenu.lowerLeftButton.IsVisible = true;

            // Each menu button pairs a ButtonPressed binding to handleInputPressed with a
            // ButtonClicked binding to its action. These are string names resolved by the binding
            // system against the data context, so renaming those members breaks the menu silently.
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("startAsyncRenameProcess", "ButtonClicked", systemProvider));
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));

            //Set our selected scene as the default
            contextMenu.lowerLeftButton.AddEventBinding(new SimpleEventBinding("setDefaultScene", "ButtonClicked", systemProvider));
            contextMenu.lowerLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));

            contextMenu.lowerRightButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            contextMenu.lowerRightButton.AddEventBinding(new SimpleEventBinding("EditUIForScene", "ButtonClicked", systemProvider));

            //Delete scene
            contextMenu.upperRightButton.AddEventBinding(new SimpleEventBinding("deleteScene", "ButtonClicked", systemProvider));
            contextMenu.upperRightButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));


            //binding the data
            contextMenu.AddBinding(new DataBinding("UIIsVisible", "SceneSelected", systemProvider));

            // The lower-right "edit UI" action is hidden here, though its bindings are still
            // wired. The model holds the menu, so it can change which buttons show.
            contextMenu.lowerRightButton.IsVisible = false;

            contextMenu.Width = .3f;
            contextMenu.Height = .4f;

            ObjectHandle<SpriteImage> addToListIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("addToList");

            // Assumes each ContextMenuPanel button has a SpriteImagePanel as its second child. A
            // different child layout makes this cast or index throw during construction.
            SpriteImagePanel addToListIconTexture = (SpriteImagePanel)contextMenu.lowerLeftButton.Children[1];
            addToListIconTexture.SpriteImage = addToListIcon;

            ObjectHandle<SpriteImage> uiIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("ui_icon");

            SpriteImagePanel uiIconTexture = (SpriteImagePanel)contextMenu.lowerRightButton.Children[1];
            uiIconTexture.SpriteImage = uiIcon;

            // The model gets the same anchor control, letting it work out menu coordinates and
            // clear or refill the anchor from its side.
            scenePickerModel.measurmentForContextMenu = this.measurmentForContextMenu;

            // The menu position is driven entirely by the model. Updating ContextMenuXPos/YPos
            // moves it within the anchor.
            contextMenu.AddBinding(new DataBinding("UIXPosition", "ContextMenuXPos", systemProvider));
            contextMenu.AddBinding(new DataBinding("UIYPosition", "ContextMenuYPos", systemProvider));

            measurmentForContextMenu.AddChild(contextMenu);

            // Stored last, after all bindings and icons are set, so the model only ever sees a
            // fully configured menu.
            this.scenePickerModel.contextMenu = contextMenu;

            ExitButton exitButton = new ExitButton(systemProvider);
            this.AddChild(exitButton);
        }

        /// <summary>
        /// Opens a modal-style help popup through the global ScreenManager describing levels, UI
        /// levels and UI screens.
        /// </summary>
        private void ScreenToolTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            GenericPopupWindow test = new GenericPopupWindow("This screen is for managing your levels, and UI Screens." + Environment.NewLine
                + "A Level is place you can build your game and have your player run around." + Environment.NewLine
                + "A UI Level is a place that you can put images for cut scenes, text, and other graphics to look pretty." + Environment.NewLine
                + "A UI Screen is a screen that can be opened inside of a level. The main screen is what will hold the buttons to control your player.", "charles", systemProvider);

            ScreenManager.Ref.TransitionToNewScreenForControl(test);
        }

        /// <summary>
        /// Shared by several buttons, so it casts the sender instead of using a field. A sender
        /// that is not a Button would throw.
        /// </summary>
        private void HandlePressedChange(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 1;
        }

        /// <summary>
        /// Restores the resting style set on press, then asks the model to add a UI screen. The
        /// embedded picker shows it through its own binding to the model.
        /// </summary>
        private void AddNewUIScreenButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 3;

            ScenePickerModel data = (ScenePickerModel)this.DataContext;

            data.AddScreen();
        }

        /// <summary>
        /// Only toggles the model flag. The checkmark binding and AddNewSceneButton_ButtonClicked
        /// both read UseDefaultType, so the next "New Level" press follows the new value.
        /// </summary>
        private void GameTypeCheckbox_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            UIControl button = (UIControl)sender;

            ScenePickerModel data = (ScenePickerModel)this.DataContext;

            data.UseDefaultType = !data.UseDefaultType;
        }

        private void AddNewSceneButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;

            // Reads the model from the button's own DataContext rather than this screen's. The
            // button must inherit the same ScenePickerModel.
            ScenePickerModel data = (ScenePickerModel)button.DataContext;

            // When keeping the type, the new level reuses the game's template type directly.
            // Otherwise the user is sent to the template picker, with the model carried in the
            // transition intent.
            if (data.UseDefaultType)
            {
                string templateType = data.LoadedGame.GameTemplateType;
                if (templateType == null)// fallback, this should never happen
                {
                    IAssetCacheSystem assetCache = data.LoadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>();

                    // Reads the "GameTemplateType" metadata entry as a second source when the
                    // loaded game has no type. gameType ends up null or empty if no usable value
                    // is stored, and addScene receives that value.
                    bool notFound = data.LoadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("GameTemplateType", out string gameType) || string.IsNullOrWhiteSpace(gameType);

                    templateType = gameType;
                }
                data.addScene(templateType);
            }
            else
            {
                ProfileBarModel profile = new ProfileBarModel(this.systemProvider);
                // The model travels as the intent's payload so the template picker can add the
                // scene after a type is chosen.
                TransitionIntent intent = new TransitionIntent(202, data);
                GameTemplatePickerScreen.ConstructAndTransitionToGameTemplatePicker(intent, button.ScreenManager.Ref, systemProvider);
            }
        }

        /// <summary>
        /// Called for each item in Scenes. Each dataContext must be a ScenePickerSceneVM, or the
        /// cast throws. The returned button becomes one tile, and its bindings resolve against that
        /// scene's view model.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button SceneMainButton = new Button(this.systemProvider);//This is the MAIN button that is our scene

            ScenePickerSceneVM scenedata = (ScenePickerSceneVM)dataContext;//we get the sceneVM

            //This block pulls in the image for each scene
            ImagePanel sceneImage = new ImagePanel(this.systemProvider);
            sceneImage.AddBinding(new DataBinding("UIImagePanelImage", "SceneIconTexture", systemProvider));
            sceneImage.AddBinding(new DataBinding("UIImageSource", "SceneIconTextureSource", systemProvider));
            sceneImage.Width = .9f;
            sceneImage.X = .05f;
            sceneImage.Height = .8f;
            sceneImage.Y = 0f;

            SceneMainButton.AddChild(sceneImage);

            // Only scenes whose SceneType is exactly "UIScreenType", the value
            // AddNewUISceneButton_ButtonClicked passes, get the "UI" badge. Other types get a
            // plain tile.
            if (scenedata.SceneMetaData.SceneType == "UIScreenType")
            {
                UIControl UIScreenIdentifier = new UIControl(this.systemProvider);
                UIScreenIdentifier.Width = .2f;
                UIScreenIdentifier.HeightType = DimensionType.Autosize;
                UIScreenIdentifier.Height = .2f;
                UIScreenIdentifier.UIStyleVariant = 5;
                // X 0.8 plus width 0.2 puts the badge flush against the tile's right edge, at the
                // top.
                UIScreenIdentifier.X = .8f;
                UIScreenIdentifier.Y = 0f;

                SceneMainButton.AddChild(UIScreenIdentifier);

                TextBlock UIScreenIdentifierText = new TextBlock(this.systemProvider);
                UIScreenIdentifierText.Text = "UI";
                UIScreenIdentifierText.TextHorizontalJustification = HorizontalAlignment.Center;
                UIScreenIdentifierText.TextVerticalJustfication = VerticalAlignment.Center;
                UIScreenIdentifierText.UIStyleVariant = 1;

                UIScreenIdentifier.AddChild(UIScreenIdentifierText);
            }

            //This block creates the text label for our scene
            TextBlock sceneLabel = new TextBlock(this.systemProvider);
            // The label text follows SceneFriendlyName, so renaming through the menu updates the
            // tile without rebuilding it.
            sceneLabel.AddBinding(new DataBinding("UITextBlockText", "SceneFriendlyName", systemProvider));
            sceneLabel.TextVerticalJustfication = VerticalAlignment.Bottom;
            sceneLabel.TextHorizontalJustification = HorizontalAlignment.Center;

            SceneMainButton.AddChild(sceneLabel);

            //These values control the size of our scene grid
            SceneMainButton.Width = .3f;
            SceneMainButton.Height = .4f;
            SceneMainButton.UIStyleVariant = 3;

            //This event is getting set for the Context Menu, It sets the propper Xpos and Ypos, and makes it visible
            SceneMainButton.AddEventBinding(new SimpleEventBinding("RootButton_ButtonPressed", "ButtonPressed", systemProvider));

            //This block of code is to set our first scene to selected
            if (!runonetime)
            {
                // The flag is set before the call, so only the first tile this screen ever builds
                // is auto-selected. Later rebuilds of the list, or new scenes, do not change the
                // selection.
                runonetime = true;
                this.scenePickerModel.setSceneSelectedModel(SceneMainButton);
            }


            return SceneMainButton;
        }
        /// <summary>
        /// Per-instance flag. A freshly constructed screen selects its first tile again.
        /// </summary>
        private bool runonetime = false;

        //My create UI Screen stuff
        private void AddNewUISceneButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Casts to UIControl, which is enough to reset the style variant set by
            // HandlePressedChange.
            UIControl button = (UIControl)sender;
            button.UIStyleVariant = 3;

            ScenePickerModel data = (ScenePickerModel)this.DataContext;

            // The "UIScreenType" string must match the check in ConstructForData for the new tile
            // to show the UI badge.
            data.addScene("UIScreenType");
        }


        //This method is called when someone clicks on a scene button in the editor
        public void newSelectionEventHandler(Object source, EventArgs e)
        {
            //This preps and clears the context menu
            measurmentForContextMenu.Children.Clear();

            // The embedded UI-screen picker's menu anchor is cleared too, so at most one context
            // menu remains after a new selection.
            uiscreens.measurmentForContextMenu2.Children.Clear();

            //This stuff is for highlighting the selected scene properly
            if(uiscreens.lastPuhsedGameButton != null)
            {
                // The previously pressed UI-screen button goes back to white, so only the new
                // choice stays highlighted.
                uiscreens.lastPuhsedGameButton.BackgroundSkinColor = Microsoft.Xna.Framework.Color.White;
            }
            
        }

        /// <summary>
        /// Subscribed to scenePickerLoaded in ConstructUI. Its empty body makes that event a no-op
        /// for now.
        /// </summary>
        public void sceneLoadedSetSelectionEvent(Object source, EventArgs e)
        {

        }



        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();
        }

        /// <summary>
        /// Carries a scene id together with the loaded game it belongs to, for passing to another
        /// screen.
        /// </summary>
        public class ScenePickerTransitionObject
        {
            public ulong sceneID { get; set; }
            public LoadedGameManagerModel loadedGame { get; set; }
            public ScenePickerTransitionObject(ulong SceneID, LoadedGameManagerModel LoadedGame)
            {
                this.sceneID = SceneID;
                this.loadedGame = LoadedGame;
            }
        }

        /// <summary>
        /// The outcome of picking: what kind of thing was chosen plus a screen id and a scene id.
        /// Which ids matter depends on PickedType.
        /// </summary>
        public class ScenePickerResult
        {
            public ScenePickerResultType PickedType { get; set; }
            public ulong ScreenId { get; set; }
            public ulong SceneId { get; set; }

            public ScenePickerResult(ScenePickerResultType resultType, ulong screenId, ulong sceneId)
            {
                this.PickedType = resultType;
                this.ScreenId = screenId;
                this.SceneId = sceneId;
            }
        }
        /// <summary>
        /// None means nothing was picked. The other three values tell a scene apart from a screen,
        /// and from a screen picked with context.
        /// </summary>
        public enum ScenePickerResultType
        {
            None,
            Scene,
            Screen,
            ScreenWithContext,
        }
    }
}

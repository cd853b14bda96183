/*
 * Builds a picker screen that shows the model's available entity templates as clickable tiles,
 * sorted into five titled sections by each template's "AssetPackFilterKey" identifier, with a
 * details panel showing the icon, name and description of the current selection. The constructor
 * that takes the models calls CreateUI once to build everything. During that build the first
 * template becomes model.currentSelectedObject, and the details panel is filled from it. Clicking
 * a tile rewrites the details panel, moves the highlight to that tile and updates the model's
 * selection. The Create button reads that selection, transitions back and asks the level model to
 * create an object template from it.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Themes;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class NewObjectSelectScreen : UIControl
    {
        /// <summary>
        /// Supplies AvailableEntityTemplates and holds currentSelectedObject, which CreateUI, the
        /// tile click handler and the Create handler all read or write.
        /// </summary>
        NewObjectSelectModel model;
        LevelEditorModel levelModel;
        IAssetCacheSystem assetCache;

        UIControl rootScreen;

        ObjectHandle<STexture> currentSelectedObjectTexture;
        string currentSelectedObjectTitle;
        string currentSelectedObjectDescription;

        /// <summary>
        /// These three details widgets are created in CreateUI and rewritten by
        /// ObjTestObject_ButtonClicked whenever a tile is clicked.
        /// </summary>
        TextBlock selectedObjectName;
        TextBlock selectedObjectDescription;
        SpriteImagePanel infoPanelImage;

        /// <summary>
        /// Outer vertical list inside the scroll panel; makeUIPanel appends to it, so it must exist
        /// before any makeUIPanel call.
        /// </summary>
        StackPanel stack;
        /// <summary>
        /// Tile currently shown as selected; null until the first click, so the first click has no
        /// earlier tile to restore.
        /// </summary>
        Button lastButtonPushed;

        /// <summary>
        /// Builds no UI and leaves model and levelModel null, so the tile and Create handlers are
        /// never hooked up on this path.
        /// </summary>
        public NewObjectSelectScreen(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        /// <summary>
        /// Both models are stored before CreateUI runs, because CreateUI reads
        /// model.AvailableEntityTemplates and the handlers it wires up use both fields.
        /// </summary>
        public NewObjectSelectScreen(NewObjectSelectModel model, LevelEditorModel levelModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.levelModel = levelModel;

            CreateUI();
        }

        private void CreateUI()
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            rootScreen = new UIControl(systemProvider);
            rootScreen.UIStyleVariant = (int)DefaultThemeDesigns.PureWhite;
            rootScreen.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(120, 120, 120);
            this.AddChild(rootScreen);

            TextBlock infoTitle = new TextBlock(systemProvider)
            {
                X = 0.4f,
                Y = 0.01f,
                Text = "Pick something to create",
                Width = 0.2f
            };
            rootScreen.AddChild(infoTitle);

            //add back button
            Modules.ExitButton exitButton = new Modules.ExitButton(systemProvider);
            rootScreen.AddChild(exitButton);

            // The scroll panel holds the five category sections; vertical scrolling lets a long
            // template list extend past the visible area.
            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.Height = 0.89f;
            scrollPanel.Y = 0.10f;
            rootScreen.AddChild(scrollPanel);

            stack = new StackPanel(systemProvider);
            stack.Direction = StackPanelDirection.DownToUp;
            stack.StackSpacing = 0.01f;
            stack.HeightType = DimensionType.Constrained;
            scrollPanel.AddChild(stack);
            
            // Each section is created here and then passed to makeUIPanel, which appends a heading
            // and a framed container to stack; the call order therefore fixes the section order:
            // players, monsters, environment, collectables, then other.
            FlowPanel players = new FlowPanel(systemProvider);
            players.HorizontalFlowSpacing = 0.01f;
            players.VerticalFlowSpacing = 0.1f;
            players.HeightType = DimensionType.Constrained;

            makeUIPanel("Players and Characters", players);
            FlowPanel monsters = new FlowPanel(systemProvider);
            monsters.HorizontalFlowSpacing = 0.01f;
            monsters.VerticalFlowSpacing = 0.1f;
            monsters.HeightType = DimensionType.Constrained;

            makeUIPanel("Monsters and weapons", monsters);
            FlowPanel detailed = new FlowPanel(systemProvider);
            detailed.HorizontalFlowSpacing = 0.01f;
            detailed.VerticalFlowSpacing = 0.1f;
            detailed.HeightType = DimensionType.Constrained;

            makeUIPanel("Environment and Level Design", detailed);
            FlowPanel collectable = new FlowPanel(systemProvider);
            collectable.HorizontalFlowSpacing = 0.01f;
            collectable.VerticalFlowSpacing = 0.1f;
            collectable.HeightType = DimensionType.Constrained;

            makeUIPanel("Collectables and Powerups", collectable);
            FlowPanel notMarked = new FlowPanel(systemProvider);
            notMarked.HorizontalFlowSpacing = 0.01f;
            notMarked.VerticalFlowSpacing = 0.1f;
            notMarked.HeightType = DimensionType.Constrained;

            makeUIPanel("Other Objects", notMarked);

            // Its getSizedString result, called with a limit of 8, becomes each tile's label in
            // place of the raw "AssetPackName" value.
            Modules.HackTheSpaces hackSpace = new Modules.HackTheSpaces();

            // True only for the first template in the list, so the default selection and the
            // spacer below are set up once; if the list is empty, this loop sets no selection.
            bool selectSomething = true;
            foreach (ObjectHandle<AssetPackageItem> assetPack in model.AvailableEntityTemplates)
            {
                // Each tile is a small vertical stack: a button carrying the pack icon, followed
                // by the name label.
                StackPanel itemStack = new StackPanel(systemProvider)
                {
                    Direction = StackPanelDirection.DownToUp,
                    Width = 0.19f,
                    Height = 0.2f,
                    UIStyleVariant = (int)DefaultThemeDesigns.PureWhite,
                    Padding = new Microsoft.Xna.Framework.Vector4(0f,0.1f,0f,0.75f),
                    BackgroundSkinColor = new Microsoft.Xna.Framework.Color(210, 210, 210)
                };

                Button itemButton = new Button(systemProvider);
                // All tiles share one handler; the clicked button's DataContext tells them apart.
                itemButton.ButtonClicked += ObjTestObject_ButtonClicked;
                 itemStack.AddChild(itemButton);

                // The icon handle comes from the "AssetPackIcon" identifier through an as-cast, so
                // a value that is not an ObjectHandle<SpriteImage> becomes null.
                SpriteImagePanel assetPackIcon = new SpriteImagePanel(assetPack.Ref.Identifiers["AssetPackIcon"] as ObjectHandle<SpriteImage>, systemProvider)
                {
                    X = 0.1f,
                    Width = 0.8f
                };
                itemButton.AddChild(assetPackIcon);

                // The filter key chooses the section: a missing key goes to "Other Objects", and
                // the values "players", "monsters", "blocks" and "collectables" go to their
                // panels. Any other value, for example "road", matches no branch, so that tile is
                // never added to a section.
                if (!assetPack.Ref.Identifiers.ContainsKey("AssetPackFilterKey"))
                {
                    notMarked.AddChild(itemStack);
                }
                else if ((string)assetPack.Ref.Identifiers["AssetPackFilterKey"] == "players")
                {
                    players.AddChild(itemStack);
                }
                else if ((string)assetPack.Ref.Identifiers["AssetPackFilterKey"] == "monsters")
                {
                    monsters.AddChild(itemStack);
                }
                else if ((string)assetPack.Ref.Identifiers["AssetPackFilterKey"] == "blocks")
                {
                    detailed.AddChild(itemStack);
                }
                else if ((string)assetPack.Ref.Identifiers["AssetPackFilterKey"] == "collectables")
                {
                    collectable.AddChild(itemStack);
                }

                // The click handler casts this back to ObjectHandle and reads BaseRef to get the
                // template.
                itemButton.DataContext = assetPack;

                TextBlock itemName = new TextBlock(systemProvider);

                
                // This is a direct cast, so a non-string "AssetPackName" value throws here, unlike
                // the as-casts used for the details panel.
                string text = (string)assetPack.Ref.Identifiers["AssetPackName"];
                itemName.Text = hackSpace.getSizedString(text,8);

                itemName.Height = 0.3f;
                itemName.TextHorizontalJustification = HorizontalAlignment.Center;
                itemStack.AddChild(itemName);

                //vertical top information
                if (selectSomething)
                {
                    //add invisible element to round things properly
                    UIControl preLabel = new UIControl(systemProvider)
                    {
                        Height = 0.2f,
                        Width = 0.001f
                    };
                    // Runs on the first pass only, adding the same small invisible control to
                    // every section before any later tiles.
                    notMarked.AddChild(preLabel);
                    players.AddChild(preLabel);
                    monsters.AddChild(preLabel);
                    detailed.AddChild(preLabel);
                    collectable.AddChild(preLabel);

                    // The first template becomes the default selection, so the details panel built
                    // below has an item to show before any click.
                    model.currentSelectedObject = assetPack.Ref;
                    selectSomething = false;
                }
            }

            //bottom info content
            UIControl blank = new UIControl(systemProvider);
            // This spacer is appended after all five sections, because every makeUIPanel call
            // finished before the loop started.
            blank.Height = 0.3f;
            blank.Width = 0.1f;
            stack.AddChild(blank);

            //separate into horizontal panel
            UIControl lPanel = new UIControl(systemProvider);
            // lPanel is the dark rounded backdrop; rPanel below shares its X of 0.6 and holds the
            // actual details widgets over the same area.
            lPanel.X = 0.6f;
            lPanel.Y = 0.125f;
            lPanel.Height = 0.7f;
            lPanel.Width = 0.35f;
            lPanel.UIStyleVariant = (int)DefaultThemeDesigns.RoundedWhite;
            lPanel.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(57, 65, 75);
            rootScreen.AddChild(lPanel);

            StackPanel rPanel = new StackPanel(systemProvider);
            rPanel.X = 0.6f;
            rPanel.Y = 0.1f;
            rPanel.Height = 0.9f;
            rPanel.Width = 0.4f;
            rPanel.Direction = StackPanelDirection.DownToUp;
            rootScreen.AddChild(rPanel);

            //header (header)
            infoPanelImage = new SpriteImagePanel(model.currentSelectedObject.Identifiers["AssetPackIcon"] as ObjectHandle<SpriteImage>, systemProvider)
            {
                Width = 0.2f,
                Height = 0.2f,
                X = 0.35f,
                Y = 0.1f,
            };
            // The icon, name and description widgets are first filled from
            // model.currentSelectedObject, so they depend on the selection set in the loop above.
            rPanel.AddChild(infoPanelImage);

            //title area
            selectedObjectName = new TextBlock(systemProvider)
            {
                Text = model.currentSelectedObject.Identifiers["AssetPackName"] as string,
                Width = 0.4f,
                Height = 0.2f,
                X = 0.25f,
                TextHorizontalJustification = HorizontalAlignment.Center,
                TextVerticalJustfication = VerticalAlignment.Center
            };
            rPanel.AddChild(selectedObjectName);

            //content (body)
            selectedObjectDescription = new TextBlock(systemProvider)
            {
                Text = model.currentSelectedObject.Identifiers["AssetPackDesc"] as string,
                X = 0.05f,
                Width = 0.8f,
                Height = 0.4f,
                TextHorizontalJustification = HorizontalAlignment.Center,
                TextVerticalJustfication = VerticalAlignment.Bottom,
            };
            rPanel.AddChild(selectedObjectDescription);

            //footer
            Button useButton = new Button(systemProvider)
            {
                X = 0.3f,
                Y = 0.025f,
                Width = 0.3f,
            };
            // The press handler only darkens the button for feedback; the click handler resets the
            // style and does the creation.
            useButton.ButtonPressed += UseObjectButton_ButtonPressed;
            useButton.ButtonClicked += UseObjectButton_ButtonClicked;
            useButton.Height = 0.15f;
            useButton.UIStyleVariant = (int)DefaultThemeDesigns.DropShadow;
            rPanel.AddChild(useButton);

            TextBlock useButtonText = new TextBlock(systemProvider)
            {
                Text = "Create!",
                TextHorizontalJustification = HorizontalAlignment.Center,
                TextVerticalJustfication = VerticalAlignment.Bottom
            };
            useButton.AddChild(useButtonText);
        }

        /// <summary>
        /// Appends a heading TextBlock and then a rounded dark StackPanel to stack, and places the
        /// given FlowPanel inside that frame, so each call adds one titled section after the
        /// previous ones.
        /// </summary>
        private void makeUIPanel(string panelName, FlowPanel flowToAdd)
        {
            //make actual panels here
            //root, vertical
            TextBlock noteWorthy = new TextBlock(systemProvider);
            noteWorthy.Text = panelName;
            noteWorthy.Height = 0.1f;
            noteWorthy.TextVerticalJustfication = VerticalAlignment.Bottom;
            stack.AddChild(noteWorthy);

            StackPanel theme = new StackPanel(systemProvider);
            theme.Direction = StackPanelDirection.DownToUp;
            theme.Width = 0.55f;
            theme.UIStyleVariant = (int)DefaultThemeDesigns.RoundedWhite;
            theme.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(57, 65, 75);
            theme.HeightType = DimensionType.Constrained;
            theme.Padding = new Microsoft.Xna.Framework.Vector4(0.15f, 0.15f, 0.15f, 0.2f);
            stack.AddChild(theme);

            //horitontal
            theme.AddChild(flowToAdd);
        }

        /// <summary>
        /// Reads the clicked tile's template from its DataContext and copies its icon, name and
        /// description into the details panel. It then moves the highlight and stores the template
        /// as the model's selection.
        /// </summary>
        private void ObjTestObject_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button itemButton = (Button)sender;
            // BaseRef is the template behind the handle set as DataContext in CreateUI.
            AssetPackageItem itemData = (AssetPackageItem)((ObjectHandle)itemButton.DataContext).BaseRef;
            ObjectHandle<SpriteImage> assetPackIcon = itemData.Identifiers["AssetPackIcon"] as ObjectHandle<SpriteImage>;

            infoPanelImage.SpriteImage = assetPackIcon;
            selectedObjectName.Text = itemData.Identifiers["AssetPackName"] as string;
            selectedObjectDescription.Text = itemData.Identifiers["AssetPackDesc"] as string;


            // The previous tile goes back to grey 180 before the new one turns white. Clicking the
            // same tile twice sets it grey and then white again, so it stays highlighted.
            if (lastButtonPushed != null)
            {
                lastButtonPushed.UIStyleVariant = (int)DefaultThemeDesigns.PureWhite;
                lastButtonPushed.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(180, 180, 180);
            }
            lastButtonPushed = itemButton;

            //change the colors to see which one was selected
            itemButton.UIStyleVariant = (int)DefaultThemeDesigns.PureWhite;
            itemButton.BackgroundSkinColor = Microsoft.Xna.Framework.Color.White;


            // This is the value the Create button later passes to levelModel.CreateObjectTemplate.
            model.currentSelectedObject = itemData;
        }

        /// <summary>
        /// Gives pressed feedback by setting the Create button to grey 150; the click handler then
        /// changes its style variant.
        /// </summary>
        private void UseObjectButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;
            btn.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(150, 150, 150);
        }

        private void UseObjectButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)DefaultThemeDesigns.RoundedWhite;

            // The selection is read into a local first; the screen then transitions back and the
            // level model creates the template from that item.
            AssetPackageItem toUse = model.currentSelectedObject;
            this.ScreenManager.Ref.TransitionBack();
            levelModel.CreateObjectTemplate(toUse);
        }
    }
}

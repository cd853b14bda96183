/*
 * Builds a detail screen for the single template held in ObjectInfoScreenModel.selectedObject: its
 * icon and name at the top, its description in the middle, a Create button below, and an exit
 * button. CreateUI runs once from the constructor that takes the models. Pressing the button sets
 * its style variant to 6; clicking sets it to Rect2 and asks the level model to create an object
 * template from the same item. Unlike the picker screen, this screen does not transition back
 * after creating.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    public class ObjectInfoPanelScreen : UIControl
    {
        /// <summary>
        /// Source of selectedObject, which is read both when building the UI and when Create is
        /// clicked.
        /// </summary>
        ObjectInfoScreenModel model;
        LevelEditorModel levelModel;
        IAssetCacheSystem assetCache;

        UIControl rootScreen;

        /// <summary>
        /// Builds no UI and leaves model and levelModel null.
        /// </summary>
        public ObjectInfoPanelScreen(ISystemProvider systemProvider) : base(systemProvider)
        {

        }
        /// <summary>
        /// The fields are set before CreateUI because it reads model.selectedObject right away.
        /// </summary>
        public ObjectInfoPanelScreen(ObjectInfoScreenModel model, LevelEditorModel levelModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.levelModel = levelModel;

            CreateUI();
        }

        private void CreateUI()
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            rootScreen = new UIControl(systemProvider);
            rootScreen.UIStyleVariant = (int)ViewMode.Rect2;
            rootScreen.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(230, 230, 230);
            this.AddChild(rootScreen);

            // Identifiers are read through as-casts below, so a wrong-typed "AssetPackIcon", name
            // or description becomes null rather than throwing. The icon is expected as an
            // ObjectHandle<STexture> here.
            AssetPackageItem assetPack = model.selectedObject;

            UIControl mainPanel = new UIControl(systemProvider);
            rootScreen.AddChild(mainPanel);

            //header (header)
            UIControl imagePanel = new UIControl(systemProvider)
            {
                X = 0.4f,
                Width = 0.2f,
                Height = 0.2f,
                Y = 0.05f,
                UIStyleVariant = (int)ViewMode.RectTransparent
            };
            // imagePanel holds both the icon and the title text, so both are positioned within its
            // 0.2 by 0.2 area.
            mainPanel.AddChild(imagePanel);

            //asset pack icon
            ImagePanel packNameImg = new ImagePanel(assetPack.Identifiers["AssetPackIcon"] as ObjectHandle<STexture>, systemProvider)
            {
                Width = 0.8f,
                Height = 0.6f,
                X = 0.1f,
                UIStyleVariant = (int)ViewMode.RectTransparent
            };


            // Sets mainPanel's style after it has been added to rootScreen; the icon is attached
            // to imagePanel on the next line.
            mainPanel.UIStyleVariant = (int)ViewMode.Rect2;
            imagePanel.AddChild(packNameImg);

            //title area
            TextBlock packNameTitle = new TextBlock(systemProvider)
            {
                Text = assetPack.Identifiers["AssetPackName"] as string,
                TextColor = new Microsoft.Xna.Framework.Color(102, 102, 102),
                TextHorizontalJustification = HorizontalAlignment.Center,
                TextVerticalJustfication = VerticalAlignment.Center
            };
            imagePanel.AddChild(packNameTitle);


            //content (body)
            TextBlock packNameDescription = new TextBlock(systemProvider)
            {
                Text = assetPack.Identifiers["AssetPackDesc"] as string,
                Y = 0.4f,
                X = 0.15f,
                Width = 0.7f,
                Height = 0.3f,
                UIStyleVariant = (int)ViewMode.RectTransparent,
                TextHorizontalJustification = HorizontalAlignment.Center,
                TextVerticalJustfication = VerticalAlignment.Bottom,
                TextColor = new Microsoft.Xna.Framework.Color(50, 50, 50)
            };
            mainPanel.AddChild(packNameDescription);

            //footer
            Button useButton = new Button(systemProvider) 
            {
                Y = 0.8f,
                X = 0.4f,
                Width = 0.2f,
            };
            // Press only changes the button's look; the click does the creation.
            useButton.ButtonPressed += UseObjectButton_ButtonPressed;
            useButton.ButtonClicked += UseObjectButton_ButtonClicked;
            useButton.Height = 0.1f;
            useButton.UIStyleVariant = (int)ViewMode.RectTransparent;
            useButton.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(200, 200, 200);
            mainPanel.AddChild(useButton);

            TextBlock useButtonText = new TextBlock(systemProvider)
            {
                Text = "Create!",
                TextColor = new Microsoft.Xna.Framework.Color(255, 255, 255),
                TextHorizontalJustification = HorizontalAlignment.Center,
                TextVerticalJustfication = VerticalAlignment.Bottom
            };
            useButton.AddChild(useButtonText);

            // The exit button is added last, directly to rootScreen rather than mainPanel.
            Modules.ExitButton exitButton = new Modules.ExitButton(systemProvider);
            rootScreen.AddChild(exitButton);
        }

        private void UseObjectButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;
            // Sets the pressed style to variant 6 directly, while the other styles use ViewMode
            // names.
            btn.UIStyleVariant = 6;
        }

        private void UseObjectButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;
            btn.UIStyleVariant = (int)ViewMode.Rect2;

            AssetPackageItem toUse = model.selectedObject;
            // Creates the template from the item this screen was built for; clicking again calls
            // CreateObjectTemplate again with the same item.
            levelModel.CreateObjectTemplate(toUse);
        }
    }
}

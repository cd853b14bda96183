/*
 * Builds a tutorial overlay for the level editor: a background picture with buttons placed over
 * it, where each button opens a popup that describes an editor feature instead of running it. The
 * constructor calls constructUI once. That call creates one container and attaches every widget to
 * it or to one of the two stack panels inside it. Each click handler makes a GenericPopupWindow
 * from a fixed description and a second name string, then gives it to ScreenManager.Ref to show as
 * a new screen. The exit button is the one exception: it steps the screen manager back, which
 * leaves the tutorial.
 */
using Microsoft.Xna.Framework;
using CaldaTra;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class LevelEditorTutorial : UIControl
    {
        /// <summary>
        /// The UI is built here in the constructor, so the control is complete when constructed and
        /// needs no later setup call.
        /// </summary>
        public LevelEditorTutorial(ISystemProvider systemProvider) : base(systemProvider)
        {
            constructUI();
        }

        /// <summary>
        /// Public and not guarded: nothing is cleared first, so calling it again adds a second full
        /// container with duplicate buttons and handler subscriptions.
        /// </summary>
        public void constructUI()
        {
            // Every later widget hangs from this container or from panels inside it, so the whole
            // layout is one subtree under this control.
            UIControl container = new UIControl(systemProvider);
            container.UIStyleVariant = 1;
            AddChild(container);

            // The background is loaded by special name from the asset cache and added to the
            // container before any button. The buttons added later have no text or image of their
            // own and are placed over regions of this picture.
            var backgroundTexture = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.STexture>("tutLevelEdit");
            var backgroundImage = new ImagePanel(backgroundTexture, systemProvider);
            container.AddChild(backgroundImage);


            // Exit is the only button here with a background colour and a text label. Its handler
            // leaves the tutorial instead of showing a popup.
            Button exitButton = new Button(systemProvider);
            exitButton.Width = 0.075f;
            exitButton.Height = 0.1f;
            exitButton.X = 0.576f;
            exitButton.UIStyleVariant = 2;
            exitButton.BackgroundSkinColor = new Color(142, 68, 173);
            exitButton.ButtonClicked += Exit_ButtonClicked;
            container.AddChild(exitButton);

            TextBlock exitText = new TextBlock(systemProvider);
            exitText.Text = "Exit";
            exitText.TextHorizontalJustification = HorizontalAlignment.Right;
            exitText.TextVerticalJustfication = VerticalAlignment.Bottom;
            exitText.TextColor = new Color(236, 240, 241);
            exitButton.AddChild(exitText);

            //tutorial
            TextBlock tutorialText = new TextBlock(systemProvider);
            // Word wrap lets the sentence break across lines inside its fixed 0.4 by 0.2 box.
            tutorialText.Text = "Tap on things in this window to find out more info.";
            tutorialText.AllowWordWrap = true;
            tutorialText.X = 0.2f;
            tutorialText.Y = 0.3f;
            tutorialText.Width = 0.4f;
            tutorialText.Height = 0.2f;
            container.AddChild(tutorialText);

            // Horizontal row for the top toolbar entries. The five buttons added to it set only
            // Width and style, so the stack places them in the order they are added: back, level
            // picker, camera editor, settings, play.
            StackPanel containerStack = new StackPanel(systemProvider);
            containerStack.Width = 0.3f;
            containerStack.Height = 0.1f;
            containerStack.Y = 0;
            containerStack.X = 0.0025f;
            containerStack.StackSpacing = 0.005f;
            containerStack.Direction = StackPanelDirection.Horizontal;
            container.AddChild(containerStack);

            //back arrow
            Button backButton = new Button(systemProvider);
            backButton.Width = 0.19f;
            backButton.UIStyleVariant = 5;
            // This and every other feature button only explain the feature. None of their handlers
            // performs the action it describes.
            backButton.ButtonClicked += BackButton_ButtonClicked;
            containerStack.AddChild(backButton);

            Button levelPickerButton = new Button(systemProvider);
            levelPickerButton.Width = 0.2f;
            levelPickerButton.UIStyleVariant = 5;
            levelPickerButton.ButtonClicked += LevelPickerButton_ButtonClicked;
            containerStack.AddChild(levelPickerButton);

            Button cameraEditorButton = new Button(systemProvider);
            cameraEditorButton.Width = 0.2f;
            cameraEditorButton.UIStyleVariant = 5;
            cameraEditorButton.ButtonClicked += CameraEditorButton_ButtonClicked;
            containerStack.AddChild(cameraEditorButton);

            Button settingsButton = new Button(systemProvider);
            settingsButton.Width = 0.2f;
            settingsButton.UIStyleVariant = 5;
            settingsButton.ButtonClicked += SettingsButton_ButtonClicked;
            containerStack.AddChild(settingsButton);

            Button playButton = new Button(systemProvider);
            playButton.Width = 0.2f;
            playButton.UIStyleVariant = 5;
            playButton.ButtonClicked += PlayButton_ButtonClicked;
            containerStack.AddChild(playButton);

            // Sits directly on the container, outside the row, at X 0.5. With width 0.075 it ends
            // at 0.575, just short of the exit button, which starts at X 0.576.
            Button drawWidgetsButton = new Button(systemProvider);
            drawWidgetsButton.Width = 0.075f;
            drawWidgetsButton.Height = 0.1f;
            drawWidgetsButton.UIStyleVariant = 5;
            drawWidgetsButton.X = 0.5f;
            drawWidgetsButton.ButtonClicked += Drawwidgetsbutton_ButtonClicked;
            container.AddChild(drawWidgetsButton);
       
            //scetchosheet
            #region scetchosheet
            StackPanel columnLeft = new StackPanel(systemProvider);
            // Vertical column for the brush, erase, move and layers buttons. Each sets only Height
            // 0.25 and style, and the stack spaces them 0.01 apart in the order they are added.
            columnLeft.Direction = StackPanelDirection.Vertical;
            columnLeft.X = 0.201f;
            columnLeft.HorizontalAlignment = HorizontalAlignment.Center;
            columnLeft.Y = 0;
            columnLeft.Width = 0.075f;
            columnLeft.Height = 0.5f;
            columnLeft.StackSpacing = 0.01f;
            container.AddChild(columnLeft);

            Button brushW = new Button(systemProvider);
            brushW.Height = 0.25f;
            brushW.UIStyleVariant = 5;
            brushW.ButtonClicked += BrushButton_ButtonClicked;
            columnLeft.AddChild(brushW);

            Button eraseW = new Button(systemProvider);
            eraseW.Height = 0.25f;
            eraseW.UIStyleVariant = 5;
            eraseW.ButtonClicked += EraseButton_ButtonClicked;
            columnLeft.AddChild(eraseW);

            Button moveW = new Button(systemProvider);
            moveW.Height = 0.25f;
            moveW.UIStyleVariant = 5;
            moveW.ButtonClicked += MoveButton_ButtonClicked;
            columnLeft.AddChild(moveW);

            Button layersW = new Button(systemProvider);
            layersW.Height = 0.25f;
            layersW.UIStyleVariant = 5;
            layersW.ButtonClicked += LayersButton_ButtonClicked;
            columnLeft.AddChild(layersW);

            // The next three buttons skip the column and sit on the container directly. addNewW
            // and moreW leave Y unset and differ only in X (0.1 and 0). objectW shares addNewW's X
            // of 0.1 but moves to Y 0.2. If the default Y is 0, addNewW's height of 0.15 ends 0.05
            // above where objectW starts.
            Button addNewW = new Button(systemProvider);
            addNewW.HorizontalAlignment = HorizontalAlignment.Center;
            addNewW.Width = 0.1f;
            addNewW.Height = 0.15f;
            addNewW.X = 0.1f;
            addNewW.ButtonClicked += NewButton_ButtonClicked;
            addNewW.UIStyleVariant = 5;
            container.AddChild(addNewW);

            Button moreW = new Button(systemProvider);
            moreW.HorizontalAlignment = HorizontalAlignment.Center;
            moreW.Width = 0.1f;
            moreW.Height = 0.15f;
            moreW.X = 0f;
            moreW.ButtonClicked += MoreButton_ButtonClicked;
            moreW.UIStyleVariant = 5;
            container.AddChild(moreW);

            Button objectW = new Button(systemProvider);
            objectW.HorizontalAlignment = HorizontalAlignment.Center;
            objectW.Width = 0.1f;
            objectW.Height = 0.15f;
            objectW.X = 0.1f;
            objectW.Y = 0.2f;
            objectW.ButtonClicked += ObjectButton_ButtonClicked;
            objectW.UIStyleVariant = 5;
            container.AddChild(objectW);
            #endregion
        }

        /// <summary>
        /// Returns to the previous screen through the shared screen manager, closing the tutorial
        /// without opening a popup.
        /// </summary>
        private void Exit_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ScreenManager.Ref.TransitionBack();
        }

        /// <summary>
        /// Every handler from here down follows the same two steps: build a GenericPopupWindow from
        /// a fixed description and a second name string, then push it as a new screen. Adding a
        /// feature means adding a button, subscribing a handler of this shape and giving the popup
        /// its text.
        /// </summary>
        private void ObjectButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("Objects that you create will show up here. Tap on them to select them and then tap on the brush tool to place them in your level.", "charles", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void MoreButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("This opens a menu that shows you all the objects currently in your game. You can organize those objects into folder, and set which ones show up in the menu first.", "lvlTool_moreButton", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        
        }

        private void NewButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("This is where you go to create new objects for your game.", "lvlTool_newButton", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void Drawwidgetsbutton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Shown for the button placed next to exit. The popup text is the only place this
            // button's role is stated.
            var warningToolips = new GenericPopupWindow("This will turn on and off the visibility of all hitboxes in your level. This can help you find objects that are missing animations, or to see how big an objects hitbox is.", "charles", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void LayersButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("Tap this button to change which layer of the level you are working on. Things on the top layer will show up over things that are on the lower layers.", "layer2", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void MoveButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("Use this tool to move around your level. You can also move by sliding two fingers around the screen. You can zoom by pinching your fingers on the level.", "sprTool_move", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void EraseButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("This tool will let you erase things on your level. I can't think of anything else interesting to say about it.", "sprTool_eraser", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void BrushButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("This tool will let you place whatever object you have selected when you tap or draw on your level.", "sprTool_brush", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void PlayButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("Pressing this will start playing your current level.", "playGameButton", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void SettingsButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("This opens the settings screen for your game. You can export your game so other people can play it, rename it and set the icon.", "gears", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void CameraEditorButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var warningToolips = new GenericPopupWindow("This will open an editor that lets you pick a new background color for your level, or adjust your camera. You can zoom in and out, or turn off the camera following the player.", "background", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);

        }

        private void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Only describes saving and exiting. The tutorial itself saves nothing and stays open
            // behind the popup.
            var warningToolips = new GenericPopupWindow("This will save and exit your game.", "sprTool_back_arrow", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        private void LevelPickerButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Same pattern as the other toolbar handlers. Only the description and the name string
            // differ.
            var warningToolips = new GenericPopupWindow("This is where you create and manage your levels, UI Screens, and the flow of your game.", "levels", systemProvider);
            ScreenManager.Ref.TransitionToNewScreenForControl(warningToolips);
        }

        //helper method
        public void createTooltipBox(string tooltip, string imagename)
        {


        }
    }
}

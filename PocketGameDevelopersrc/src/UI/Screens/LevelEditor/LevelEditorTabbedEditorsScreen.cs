/*
 * Builds a tabbed editor screen that hosts a supplied color picker and camera editor in two docks,
 * plus a background-music panel, with save and exit buttons in the top right. The two tab buttons
 * switch which dock is visible and swap their tints. A caller hands in a transition intent through
 * TransitionedToWithIntent. The save button fills that intent with the picked color and opacity
 * and marks it confirmed, or canceled when no color is selected. The exit button marks it
 * canceled, and both buttons then return to the previous screen.
 */
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.CameraEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    class LevelEditorTabbedEditorsScreen : UIControl
    {
        /// <summary>
        /// Tint for the selected tab button; the tab handlers swap it with inactiveColor so exactly
        /// one of the two tab buttons shows it.
        /// </summary>
        private Color activeColor = new Color(230, 230, 230);
        private Color inactiveColor = new Color(215, 215, 215);

        /// <summary>
        /// Both exit textures are kept so the press handler and click handler can swap the exit
        /// icon between its pressed and normal images.
        /// </summary>
        private ObjectHandle<SpriteImage> exitTexture;
        private ObjectHandle<SpriteImage> checkTexture;
        private ObjectHandle<SpriteImage> exitTexturePressed;

        private IAssetCacheSystem assetCache;

        private UIControl UIEditorDock;
        private UIControl ColorPickerDock;

        private Button ColorEditorTabButton;
        private Button UIEditorTabButton;

        private GenericColorPickerScreen ColorScreen;

        /// <summary>
        /// Intent received in TransitionedToWithIntent; the save and exit handlers write their
        /// result into it, so they rely on that method having run first.
        /// </summary>
        private TransitionIntent sourceIntent;

        public LevelEditorTabbedEditorsScreen(ISystemProvider systemProvider) : base(systemProvider) 
        {
        }

        //Pass in Contols
        public LevelEditorTabbedEditorsScreen(GenericColorPickerScreen colorScreen, CameraEditorScreen CameraEditor, ComposedMusicPropEditorPanel backgroundmusic, ISystemProvider systemProvider) : base(systemProvider) 
        {
            // Kept so the tab handler and save handler can reach the picker's close buttons,
            // selected swatch and opacity later.
            ColorScreen = colorScreen;

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            //Background
            this.UIStyleVariant = 1;
            this.BackgroundSkinColor = new Color(230, 230, 230);

            //The top tab to choose different sub tools
            {
                StackPanel tabSwitcherStack = new StackPanel(systemProvider);
                tabSwitcherStack.UIStyleVariant = 1;
                tabSwitcherStack.BackgroundSkinColor = new Color(200, 200, 200);
                tabSwitcherStack.Height = 0.20f; //20%
                tabSwitcherStack.StackSpacing = 0.01f; //1% spaces
                tabSwitcherStack.Direction = StackPanelDirection.LeftToRight;
                this.AddChild(tabSwitcherStack);

                //Colors
                ColorEditorTabButton = new Button(systemProvider);
                ColorEditorTabButton.Width = 0.25f;
                // The color tab starts active, matching ColorPickerDock being visible and
                // UIEditorDock hidden at construction.
                ColorEditorTabButton.BackgroundSkinColor = activeColor;
                ColorEditorTabButton.UIStyleVariant = 1;
                ColorEditorTabButton.ButtonClicked += ColorEditorTabButton_ButtonClicked;
                tabSwitcherStack.AddChild(ColorEditorTabButton);

                TextBlock colorEditorLabel = new TextBlock(systemProvider);
                colorEditorLabel.Text = "Background Editor";
                colorEditorLabel.TextHorizontalJustification = HorizontalAlignment.LEFT;
                ColorEditorTabButton.AddChild(colorEditorLabel);

                //UI Editor
                UIEditorTabButton = new Button(systemProvider);
                UIEditorTabButton.Width = 0.25f;
                UIEditorTabButton.BackgroundSkinColor = inactiveColor;
                UIEditorTabButton.UIStyleVariant = 1;
                UIEditorTabButton.ButtonClicked += UIEditorTabButton_ButtonClicked;
                tabSwitcherStack.AddChild(UIEditorTabButton);

                #region Color Editor
                //Dock for the Color Editor
                ColorPickerDock = new UIControl(systemProvider);
                ColorPickerDock.Y = 0.15f;
                ColorPickerDock.Height = 0.85f;

                this.AddChild(ColorPickerDock);

                // The picker is added to the dock before its own close buttons are hidden, because
                // this screen's save and exit buttons replace them.
                ColorPickerDock.AddChild(colorScreen);
                colorScreen.closingButtonStack.IsVisible = false; //hide the exit button

                TextBlock uiEditorLabel = new TextBlock(systemProvider);
                uiEditorLabel.Text = "Camera Editor";
                uiEditorLabel.TextHorizontalJustification = HorizontalAlignment.LEFT;
                UIEditorTabButton.AddChild(uiEditorLabel);

                UIEditorDock = new UIControl(systemProvider);
                UIEditorDock.Y = 0.15f;
                UIEditorDock.Height = 0.9f;
                // Hidden until the camera tab is clicked, so only one dock shows at a time.
                UIEditorDock.IsVisible = false;
                this.AddChild(UIEditorDock);

                UIEditorDock.AddChild(CameraEditor);
                // Added to the screen itself rather than to either dock, so the music panel stays
                // visible whichever tab is active.
                this.AddChild(backgroundmusic);
                #endregion
            }

            //Save and Exit Stack on the top right
            {
                StackPanel buttonRowStack = new StackPanel(systemProvider);
                buttonRowStack.X = 0;
                buttonRowStack.Y = 0;
                // Right alignment pins the row to the top-right corner; X and Y of zero are then
                // offsets from that edge.
                buttonRowStack.HorizontalAlignment = HorizontalAlignment.RIGHT;
                buttonRowStack.Height = 0.1f; //10%
                buttonRowStack.Width = 0.15f; //15%
                buttonRowStack.Direction = StackPanelDirection.LeftToRight;
                buttonRowStack.StackSpacing = 0.0f;

                this.AddChild(buttonRowStack);

                //Save Level Button
                {
                    Button saveButton = new Button(systemProvider);
                    // Two buttons at 0.49 each with zero spacing fill 98% of the row's width.
                    saveButton.Width = 0.49f;
                    saveButton.ButtonClicked += CheckButton_ButtonClicked;
                    saveButton.ButtonPressed += CheckButton_ButtonPressed;
                    buttonRowStack.AddChild(saveButton);

                    // The image panel is the button's first child, which the click handler relies
                    // on when it reads Children[0].
                    checkTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("default_checkmark");
                    SpriteImagePanel checkImage = new SpriteImagePanel(checkTexture, systemProvider);
                    checkImage.X = 0.25f;
                    checkImage.Y = 0.25f;
                    checkImage.Width = 0.5f;
                    checkImage.HeightType = DimensionType.ASPECT;
                    checkImage.Height = 0.5f;
                    saveButton.AddChild(checkImage);
                }

                //Exit Without Saving Button
                {
                    Button exitButton = new Button(systemProvider);
                    exitButton.Width = 0.49f;
                    exitButton.ButtonClicked += ExitButton_ButtonClicked;
                    exitButton.ButtonPressed += ExitButton_ButtonPressed;
                    buttonRowStack.AddChild(exitButton);

                    exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
                    exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");

                    SpriteImagePanel exitImage = new SpriteImagePanel(exitTexture, systemProvider);
                    exitImage.X = 0.2f;
                    exitImage.Y = 0.2f;
                    exitImage.Width = 0.6f;
                    exitImage.HeightType = DimensionType.ASPECT;
                    exitImage.Height = 0.6f;
                    exitButton.AddChild(exitImage);
                }
            }
        }

        /// <summary>
        /// Called when the screen manager shows this screen; the intent it stores is the one handed
        /// back on save or exit.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);

            sourceIntent = intent;

            // The same intent is also passed on to the color picker, so both screens share one
            // intent object.
            ColorScreen.setSourceIntentHackBeacuseDarrenisConfused(intent);
        }


        private void CheckButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button b = (Button)sender;
            SpriteImagePanel image = (SpriteImagePanel)b.Children[0];
        }
        private void CheckButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button b = (Button)sender;
            SpriteImagePanel image = (SpriteImagePanel)b.Children[0];
            // Tints the checkmark green as feedback just before leaving the screen.
            image.ImageColor = Color.Green;

            // Set to confirmed first and overridden below with canceled when no swatch is
            // selected, so the caller only gets a color alongside a confirmed result.
            sourceIntent.IntentResult = TransitionIntentResult.Confirmed;
            if(ColorScreen.SelectedColorButton != null)
            {
                Button selectedColorButton = ColorScreen.SelectedColorButton;

                // The selected swatch's data context holds its color; only its alpha is replaced
                // below.
                Color selectedAlpha = (Color)ColorScreen.SelectedColorButton.DataContext;
                // Maps the 0 to 100 opacity percentage onto a 0 to 255 alpha byte, truncating the
                // fraction: for example 50 gives 0.5 × 255 = 127.5, which becomes 127, and 100
                // gives 255.
                byte opacity = (byte)(((float)ColorScreen.OpacityPercentage / 100f) * 255f);
                selectedAlpha.A = opacity;

                sourceIntent.ResultValue = selectedAlpha;
            }
            else
            {
                sourceIntent.IntentResult = TransitionIntentResult.Canceled;
            }

            // Returns to the previous screen carrying the filled-in intent; no new screen or data
            // is passed in the first two arguments.
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button b = (Button)sender;
            SpriteImagePanel image = (SpriteImagePanel)b.Children[0];
            // Shows the pressed exit icon while the button is held down; the click handler
            // restores the normal icon.
            image.SpriteImage = exitTexturePressed;
        }
       
        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button b = (Button)sender;
            SpriteImagePanel image = (SpriteImagePanel)b.Children[0];
            // Restores the normal icon, since the press handler left the pressed image in place.
            image.SpriteImage = exitTexture;
            // Marks the input as handled before leaving the screen.
            e.InputSystem.Handled = true;

            sourceIntent.IntentResult = TransitionIntentResult.Canceled;
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        #region Tabs
        private void UIEditorTabButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Hides the color dock and shows the camera dock, then swaps the two tab tints to
            // match.
            ColorPickerDock.IsVisible = false;
            UIEditorDock.IsVisible = true;

            UIEditorTabButton.BackgroundSkinColor = activeColor;
            ColorEditorTabButton.BackgroundSkinColor = inactiveColor;
        }

        private void ColorEditorTabButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ColorPickerDock.IsVisible = true;
            // The picker's close buttons are hidden again each time this tab is shown, so the
            // picker's own exit never appears alongside this screen's save and exit buttons.
            ColorScreen.closingButtonStack.IsVisible = false;
            UIEditorDock.IsVisible = false;

            UIEditorTabButton.BackgroundSkinColor = inactiveColor;
            ColorEditorTabButton.BackgroundSkinColor = activeColor;
        }
        #endregion
    }
}

/*
 * Builds a main menu with a black backdrop, a centred dim gray panel covering 80% in each
 * direction, and two buttons labelled Start and Exit. Handlers attached here recolour each button
 * when it is pressed and again when it is clicked. Clicking Start also creates a PlayScreen with a
 * new PlayScreenModel as its context. It then asks the button's screen manager to open a new
 * screen holding it and transition to it.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.TUTRIAL.Screens
{
    public class MainMenuScreen : UIControl
    {
        public MainMenuScreen(ISystemProvider systemProvider) : base(systemProvider) {
            UIControl RootControl = new UIControl(systemProvider);
            RootControl.UIStyleVariant = 1;
            RootControl.BackgroundSkinColor = Microsoft.Xna.Framework.Color.Black;
            this.AddChild(RootControl);

            UIControl RoundControl = new UIControl(systemProvider);
            RoundControl.Width = 0.8f;
            RoundControl.Height = 0.8f;
            RoundControl.VerticalAlignment = VerticalAlignment.Center;
            RoundControl.HorizontalAlignment = HorizontalAlignment.Center;
            RoundControl.UIStyleVariant = 1;
            RoundControl.BackgroundSkinColor = Microsoft.Xna.Framework.Color.DimGray;
            this.AddChild(RoundControl);

            // Button 1
            Button LeftBox = new Button(systemProvider);
            LeftBox.Width = 0.2f;
            LeftBox.Height = 0.15f;
            LeftBox.VerticalAlignment = VerticalAlignment.Center;
            // Example: with Width 0.2 this gives (1 - 0.2) / 4 = 0.2, placing the Start button in
            // the left part of the screen, while Exit sits at 0.55.
            LeftBox.X = (1 - LeftBox.Width)/4;
            LeftBox.UIStyleVariant = 3;
            LeftBox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.SlateBlue;
            TextBlock LeftText = new TextBlock(systemProvider);
            LeftText.Text = "Start";
            LeftBox.AddChild(LeftText);
            LeftText.TextHorizontalJustification = HorizontalAlignment.Center;
            LeftText.TextVerticalJustfication = VerticalAlignment.Center;
            this.AddChild(LeftBox);

            // Press and click are handled separately. Pressing switches to style variant 1 with a
            // highlight colour, and clicking switches to variant 2 with BurlyWood.
            LeftBox.ButtonClicked += LeftBox_ButtonClicked;

            LeftBox.ButtonPressed += LeftBox_ButtonPressed;

            // Button 2
            Button RightBox = new Button(systemProvider);
            RightBox.Width = 0.2f;
            RightBox.Height = 0.15f;
            RightBox.VerticalAlignment = VerticalAlignment.Center;
            RightBox.X = 0.55f;
            RightBox.UIStyleVariant = 2;
            RightBox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.Gray;
            TextBlock RightText = new TextBlock(systemProvider);
            RightText.Text = "Exit";
            RightBox.AddChild(RightText);
            RightText.TextHorizontalJustification = HorizontalAlignment.Center;
            RightText.TextVerticalJustfication = VerticalAlignment.Center;

            RightBox.ButtonClicked += RightBox_ButtonClicked;

            RightBox.ButtonPressed += RightBox_ButtonPressed;

            this.AddChild(RightBox);
        }

        private void RightBox_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // The cast assumes the sender is a Button, as it is for the handlers attached in the
            // constructor; any other sender throws InvalidCastException.
            Button RightBox = (Button)sender;
            RightBox.UIStyleVariant = 1;
            RightBox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.DarkRed;
        }

        private void RightBox_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button RightBox = (Button)sender;
            RightBox.UIStyleVariant = 2;
            RightBox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.BurlyWood;
        }

        private void LeftBox_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button LeftBox = (Button)sender;
            LeftBox.UIStyleVariant = 1;
            LeftBox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.BlueViolet;
        }

        private void LeftBox_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button LeftBox = (Button)sender;
            LeftBox.UIStyleVariant = 2;
            LeftBox.BackgroundSkinColor = Microsoft.Xna.Framework.Color.BurlyWood;

            PlayScreen playscreen = new PlayScreen(systemProvider);

            // Define our model
            PlayScreenModel playScreenModel = new PlayScreenModel(systemProvider);
            playscreen.DataContext = playScreenModel;
            // Requires this screen's DataContext to be a PlayScreenModel.LevelModel. Any other
            // type throws InvalidCastException, and a null context makes the ConflictPhrase read
            // throw. Either way the navigation below never runs.
            var levelmodel = (PlayScreenModel.LevelModel) this.DataContext;

            string conflict = levelmodel.ConflictPhrase;

            // Now get the screen manager
            var screenManager = LeftBox.ScreenManager;
            // The screen manager comes from the clicked button rather than from the scene-wide
            // CUIManager lookup. A new screen is activated, the play screen is placed in it, and
            // then the transition starts.
            ObjectHandle<UIScreen> screenHandle = screenManager.Ref.ActivateNewScreen();
            screenHandle.Ref.AddChild(playscreen);
            screenManager.Ref.TransitionTo(screenHandle, null, null);
        }
    }
}

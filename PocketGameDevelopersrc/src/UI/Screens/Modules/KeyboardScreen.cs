/*
 * Shows an on-screen keyboard that edits one line of text and hands it back to the screen that
 * opened it. The constructor builds a light background, an input box at the top, four staggered
 * key rows filled from a fixed grid, and spacebar, backspace, Done and exit controls. The
 * displayed text is also the edit buffer. Once editing starts it ends in a "|" caret, so each key
 * handler strips that last character, applies its change and appends the caret again. Each button
 * takes the pressed style on press and the normal style on click. Done strips the caret and
 * returns the text through the intent saved on arrival.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class KeyboardScreen : UIControl
    {
        private KeyboardModel model;
        private CaldaTra.Engine.Systems.IAssetCacheSystem assetCache;
        private StackPanel TopKeyboardRow;
        private StackPanel SecondKeyboardRow;
        private StackPanel ThirdKeyboardRow;
        private StackPanel FourthKeyboardRow;
        /// <summary>
        /// Rows in top-to-bottom order, indexed by the first dimension of the key grid, so grid row
        /// i lands in panel i.
        /// </summary>
        private StackPanel[] currentPanel;
        private UIControl inputArea;
        private TextBlock inputText;
        /// <summary>
        /// Intent received on arrival. The Done handler writes its result into it, so that handler
        /// relies on TransitionedToWithIntent having run first.
        /// </summary>
        private CaldaTra.UI.TransitionIntent sourceIntent;

        public override void TransitionedToWithIntent(CaldaTra.UI.TransitionIntent intent, CaldaTra.UI.ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            sourceIntent = intent;
        }

        /// <summary>
        /// Builds no child controls; only the model-taking constructor lays out the keyboard.
        /// </summary>
        public KeyboardScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Style variants swapped by the button handlers: press shows 5, click restores 2.
        /// </summary>
        int notPressed = 2;
        int pressed = 5;

        public KeyboardScreen(KeyboardModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl bg = new UIControl(systemProvider);
            bg.UIStyleVariant = 1;
            bg.BackgroundSkinColor = new Color(230, 230, 230);
            AddChild(bg);
            inputArea = new UIControl(systemProvider);
            inputArea.X = 0.3f;
            inputArea.Y = 0.05f;
            inputArea.Width = 0.4f;
            inputArea.Height = 0.1f;
            inputArea.UIStyleVariant = 2;
            bg.AddChild(inputArea);
            inputText = new TextBlock(systemProvider);
            inputText.UIStyleVariant = 0;
            inputText.TextColor = new Color(102, 102, 102);
            inputArea.AddChild(inputText);

            // A non-empty starting string gets the caret appended, so the handlers'
            // strip-last-character step removes the caret rather than real text. An empty string
            // shows nothing, and the key and spacebar handlers treat that as having no caret to
            // strip.
            if (model.editString != "")
            {
                inputText.Text = model.editString + "|";
            }
            else
            {
                inputText.Text = "";
            }

            // Each row sits 0.15 lower than the one before and is indented a little further (0.01,
            // 0.025, 0.05, 0.1), which staggers the rows like a physical keyboard.
            TopKeyboardRow = new StackPanel(systemProvider);
            TopKeyboardRow.Y = 0.2f;
            TopKeyboardRow.X = 0.01f;
            TopKeyboardRow.Direction = StackPanelDirection.Horizontal;
            TopKeyboardRow.StackSpacing = 0.01f;
            bg.AddChild(TopKeyboardRow);

            SecondKeyboardRow = new StackPanel(systemProvider);
            SecondKeyboardRow.Y = 0.35f;
            SecondKeyboardRow.X = 0.025f;
            SecondKeyboardRow.Direction = StackPanelDirection.Horizontal;
            SecondKeyboardRow.StackSpacing = 0.01f;
            bg.AddChild(SecondKeyboardRow);

            ThirdKeyboardRow = new StackPanel(systemProvider);
            ThirdKeyboardRow.Y = 0.5f;
            ThirdKeyboardRow.X = 0.05f;
            ThirdKeyboardRow.Direction = StackPanelDirection.Horizontal;
            ThirdKeyboardRow.StackSpacing = 0.01f;
            bg.AddChild(ThirdKeyboardRow);

            FourthKeyboardRow = new StackPanel(systemProvider);
            FourthKeyboardRow.Y = 0.65f;
            FourthKeyboardRow.X = 0.1f;
            FourthKeyboardRow.Direction = StackPanelDirection.Horizontal;
            FourthKeyboardRow.StackSpacing = 0.01f;
            bg.AddChild(FourthKeyboardRow);

            currentPanel = new StackPanel[] { TopKeyboardRow, SecondKeyboardRow, ThirdKeyboardRow, FourthKeyboardRow};

            // Key grid of 4 rows by 10 columns. Empty strings pad the shorter rows and are
            // skipped, so the rows get 10, 10, 9 and 7 keys.
            string[,] allKeys = new string[,]
            {
                 {"1" , "2" , "3" , "4" , "5", "6", "7", "8", "9", "0"},
                 {"q" , "w" , "e" , "r" , "t", "y", "u", "i", "o", "p"},
                 {"a" , "s" , "d" , "f" , "g", "h", "j", "k", "l", ""},
                 {"z" , "x" , "c" , "v" , "b", "n", "m", "" , "" , ""},
            };

            for (int i = 0; i < allKeys.GetLength(0); i++)
            {
                for (int j = 0; j < allKeys.GetLength(1); j++)
                {
                    if (allKeys[i, j] != "")
                    {
                        currentPanel[i].AddChild(createKeyboardButton(allKeys[i, j]));
                    }
                }
            }

            Button SpacebarButton = new Button(systemProvider);
            SpacebarButton.Width = 0.3f;
            SpacebarButton.Height = 0.1f;
            SpacebarButton.UIStyleVariant = notPressed;
            SpacebarButton.X = 0.4f;
            SpacebarButton.Y = 0.8f;
            SpacebarButton.ButtonClicked += SpacebarButton_ButtonClicked;
            SpacebarButton.ButtonPressed += SpacebarButton_ButtonPressed;
            bg.AddChild(SpacebarButton);

            TextBlock backSpace = new TextBlock(systemProvider);
            backSpace.Text = "<-";
            backSpace.TextHorizontalJustification = HorizontalAlignment.Right;
            backSpace.TextVerticalJustfication = VerticalAlignment.Bottom;
            backSpace.TextColor = new Color(102, 102, 102);

            Button BackSpaceButton = new Button(systemProvider);
            BackSpaceButton.Width = 0.1f;
            BackSpaceButton.Height = 0.1f;
            BackSpaceButton.UIStyleVariant = notPressed;
            BackSpaceButton.AddChild(backSpace);
            BackSpaceButton.ButtonClicked += BackSpaceButton_ButtonClicked;
            BackSpaceButton.ButtonPressed += BackSpaceButton_ButtonPressed;
            // Added after the letter keys, so backspace ends up at the right end of the bottom
            // row.
            FourthKeyboardRow.AddChild(BackSpaceButton);

            TextBlock done = new TextBlock(systemProvider);
            done.Text = "Done";
            done.TextHorizontalJustification = HorizontalAlignment.Right;
            done.TextVerticalJustfication = VerticalAlignment.Bottom;
            done.TextColor = Color.White;

            Button SubmitButton = new Button(systemProvider);
            SubmitButton.Width = 0.1f;
            SubmitButton.Height = 0.2f;
            SubmitButton.X = 0.85f;
            SubmitButton.Y = 0.8f;
            SubmitButton.UIStyleVariant = notPressed;
            SubmitButton.AddChild(done);
            SubmitButton.BackgroundSkinColor = Color.Green;
            SubmitButton.ButtonClicked += SubmitButton_ButtonClicked;
            SubmitButton.ButtonPressed += SubmitButton_ButtonPressed;
            bg.AddChild(SubmitButton);

            ExitButton exit = new ExitButton(systemProvider);
            bg.AddChild(exit);

        }

        private void SubmitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            
        }

        /// <summary>
        /// Marks the intent Ok, then drops the last character (the caret) and returns the rest, but
        /// only when the text is non-empty. For example, "cat|" returns "cat". If nothing was ever
        /// typed the text is empty and the screen stays open. After everything is erased the text
        /// is "|", so an empty string is returned.
        /// </summary>
        private void SubmitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            sourceIntent.IntentResult = TransitionIntentResult.Ok;
            if (inputText.Text.Length > 0)
            {
                string result = inputText.Text.Remove(inputText.Text.Length - 1);
                sourceIntent.ResultValue = result;
                ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
            }
        }

        private void SpacebarButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button b = (Button)sender;

            b.UIStyleVariant = pressed;
        }

        /// <summary>
        /// Replaces the caret with a space followed by a new caret, so "ab|" becomes "ab |". On
        /// empty text, where there is no caret to strip, it yields " |".
        /// </summary>
        private void SpacebarButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button b = (Button)sender;
            b.UIStyleVariant = notPressed;

            if (inputText.Text.Length > 0)
            {
                inputText.Text = inputText.Text.Remove(inputText.Text.Length - 1);
            }
            inputText.Text = inputText.Text + " |";
        }

        /// <summary>
        /// Needs at least two characters, one real character plus the caret. It removes both and
        /// adds the caret back, so "ab|" becomes "a|" and "a|" becomes "|". A lone "|" is left
        /// unchanged.
        /// </summary>
        private void BackSpaceButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button b = (Button)sender;
            b.UIStyleVariant = notPressed;

            if (inputText.Text.Length > 1)
            {
                inputText.Text = inputText.Text.Remove(inputText.Text.Length - 2);
                inputText.Text = inputText.Text + "|";
            }
        }

        private void BackSpaceButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button b = (Button)sender;
            b.UIStyleVariant = pressed;
        }

        /// <summary>
        /// Builds a letter key whose label TextBlock is its first child. ThisKey_ButtonClicked
        /// reads Children[0] to get the typed text, so the label must stay the first child added.
        /// </summary>
        private Button createKeyboardButton(string buttonName)
        {
            Button button = new Button(systemProvider);
            button.UIStyleVariant = notPressed;
            button.Width = 0.095f;
            button.Height = 0.1f;
            button.ButtonClicked += ThisKey_ButtonClicked;
            button.ButtonPressed += ThisKey_ButtonPressed;

            TextBlock text = new TextBlock(systemProvider);
            text.Text = buttonName;
            text.TextHorizontalJustification = HorizontalAlignment.Right;
            text.TextVerticalJustfication = VerticalAlignment.Bottom;
            text.TextColor = new Color(102, 102, 102);

            button.AddChild(text);
            return button;
        }

        private void ThisKey_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button b = (Button)sender;
            b.UIStyleVariant = pressed;
        }

        /// <summary>
        /// Inserts the key's label before the caret, so "ab|" plus "c" gives "abc|". On empty text
        /// there is no caret to strip, so "c" gives "c|".
        /// </summary>
        private void ThisKey_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button b = (Button)sender;
            b.UIStyleVariant = notPressed;
            var txt = b.Children[0] as TextBlock;
            string buttonStr = txt.Text;

            if (inputText.Text.Length <= 0)
            {
                inputText.Text = "";
            }
            else
            {
                inputText.Text = inputText.Text.Remove(inputText.Text.Length - 1);
            }

            inputText.Text = inputText.Text + buttonStr;
            inputText.Text = inputText.Text + "|";
        }

    }
}

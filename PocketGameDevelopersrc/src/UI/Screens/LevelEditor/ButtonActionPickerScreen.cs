/*
 * Shows a narrow side panel that lists option strings as buttons and hands the chosen one back to
 * the screen that opened it. The stack's items come from the OptionNames of whatever DataContext
 * is assigned, and ConstructForData builds the control for each item. TransitionedToWithIntent
 * stores the incoming intent. An option click fills that same intent with Yes and the option
 * string, while the exit button marks it Cancel; both then transition back returning it. When no
 * intent was stored, the exit button simply transitions back.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class ButtonActionPickerScreen : UIControl, IUITemplateSelector
    {
        private TransitionIntent sourceIntent;

        public ButtonActionPickerScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Placed at the right edge: starting at 0.72 with width 0.275, it ends at 0.995 and
            // spans the full height.
            X = 0.72f;
            Y = 0f;
            Height = 1f;
            Width = 0.275f;

            //the main window
            UIControl window = new UIControl(systemProvider);
            window.UIStyleVariant = UIStyles.PanelStyle;
            AddChild(window);

            //the stackpanel for the dialog options
            StackPanel optionsStack = new StackPanel(systemProvider);
            // Items are read from the OptionNames member of this control's DataContext, so the
            // opener must set a DataContext carrying that list before the screen is shown.
            optionsStack.AddBinding(new DataBinding("ItemsSource", "OptionNames", systemProvider));
            // Passing this as the template makes the stack call ConstructForData to build every
            // item's control.
            optionsStack.ItemsSourceTemplate = this;
            optionsStack.StackSpacing = 0.01f;
            optionsStack.Direction = StackPanelDirection.Vertical;
            optionsStack.Y = 0.15f;
            window.AddChild(optionsStack);

            //the choicepicker title
            TextBlock title = new TextBlock(systemProvider);
            title.AllowWordWrap = true;
            title.Width = 0.8f;
            title.Height = 1f;
            title.Text = "Button Action";
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.VerticalAlignment = VerticalAlignment.Top;
            window.AddChild(title);

            //buttons in the menu
            UIControl button = new Button(systemProvider);
            button.X = 0.015f;
            button.HorizontalAlignment = HorizontalAlignment.Right;
            button.Y = 0.01f;
            button.Height = 0.15f;
            button.Width = 0.15f;
            ((Button)button).ButtonClicked += ExitButton_ButtonClicked;
            ((Button)button).ButtonPressed += ExitButton_ButtonPressed;
            AddChild(button);

            ObjectHandle<SpriteImage> exitHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            //the size does not matter on this because it will fit into the height of the parent
            UIControl closeSprite = new SpriteImagePanel(exitHandle, systemProvider);
            closeSprite.X = 0.2f;
            closeSprite.Y = 0.2f;
            closeSprite.Width = 0.6f;
            closeSprite.HeightType = DimensionType.Scaled;
            closeSprite.Height = 0.6f;
            // Added as the button's first child; both exit handlers cast Children[0] to
            // SpriteImagePanel, so it must stay first.
            button.AddChild(closeSprite);
        }

        /// <summary>
        /// Builds one clickable row per option. dataContext must be a string because it is cast
        /// directly for the label, and a non-string throws InvalidCastException.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            UIControl winHolder = new Button(systemProvider);
            winHolder.UIStyleVariant = UIStyles.ButtonStyle3;
            winHolder.Height = 0.125f;
            ((Button)winHolder).ButtonClicked += Name_ButtonClicked;

            //the options name
            TextBlock nameText = new TextBlock(systemProvider);
            nameText.Text = ((string)dataContext);
            nameText.TextHorizontalJustification = HorizontalAlignment.Center;
            nameText.TextVerticalJustfication = VerticalAlignment.Center;
            winHolder.AddChild(nameText);

            return winHolder;
        }

        private void Name_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            // The option comes from the button's DataContext rather than from its label, so each
            // row's DataContext must be its option string.
            string optionName = (string)button.DataContext;

            ScreenManager sceneManager = ((UIControl)sender).ScreenManager.Ref;
            // This is the intent object received in TransitionedToWithIntent, shared with the
            // opener, which reads IntentResult and ResultValue after the transition back.
            sourceIntent.IntentResult = TransitionIntentResult.Yes;
            sourceIntent.ResultValue = optionName;

            sceneManager.TransitionBackReturningIntent(null, null, sourceIntent);
        }

        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            SpriteImagePanel panel = (SpriteImagePanel)button.Children[0];
        }

        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            SpriteImagePanel panel = (SpriteImagePanel)button.Children[0];

            ScreenManager sceneManager = ((UIControl)sender).ScreenManager.Ref;
            // Opened without an intent, there is nothing to report, so it only goes back.
            if (sourceIntent == null)
            {
                sceneManager.TransitionBack(null, null);
                return;
            }
            else
            {
                // Cancel leaves ResultValue unused, because the panel that opens this picker acts
                // only on a Yes result.
                sourceIntent.IntentResult = TransitionIntentResult.Cancel;
                sceneManager.TransitionBackReturningIntent(null, null, sourceIntent);
            }
        }
        /// <summary>
        /// Must run before any click, because both click handlers write to the intent stored here.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            this.sourceIntent = intent;
        }
    }
}

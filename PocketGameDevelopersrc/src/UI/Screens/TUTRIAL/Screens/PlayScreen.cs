/*
 * Builds the play view: a vertical black stack panel holds a conflict box, a dialogue-options box
 * and an exit button, in that order. The conflict box shows a fixed "Conflict" label over a text
 * block bound to the Conflict property of the DataContext. The options box holds a stack panel
 * whose items come from a binding to ActionList and whose rows are made by this class's
 * ConstructForData. Each option is a plain button showing its item's text, with no click handling
 * attached here.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.TUTRIAL.Screens
{
    /// <summary>
    /// The screen acts as its own item template: the dialogue stack panel calls ConstructForData
    /// once for each entry in ActionList.
    /// </summary>
    public class PlayScreen : UIControl, IUITemplateSelector
    {
        public PlayScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            /// Root
            StackPanel RootStackPanel = new StackPanel(systemProvider);
            RootStackPanel.UIStyleVariant = 1;
            RootStackPanel.BackgroundSkinColor = Microsoft.Xna.Framework.Color.Black;
            RootStackPanel.Direction = StackPanelDirection.Vertical;
            this.AddChild(RootStackPanel);

            /// Conflict Info
            UIControl ConflictInfoControl = new UIControl(systemProvider);
            ConflictInfoControl.Width = 0.8f;
            ConflictInfoControl.Height = 0.4f;
            ConflictInfoControl.HorizontalAlignment = HorizontalAlignment.Center;
            ConflictInfoControl.UIStyleVariant = 4;
            ConflictInfoControl.BackgroundSkinColor = Microsoft.Xna.Framework.Color.DarkGray;
            RootStackPanel.AddChild(ConflictInfoControl);

            TextBlock ConflictTextBlock = new TextBlock(systemProvider);
            ConflictTextBlock.Text = "Conflict";
            ConflictTextBlock.X = 0.01f;
            ConflictTextBlock.Y = 0.01f;
            ConflictInfoControl.AddChild(ConflictTextBlock);

            TextBlock ConflictPhraseTextBlock = new TextBlock(systemProvider);
            // The binding path comes from nameof and so is just "Conflict". It resolves
            // against whatever DataContext holds, which has to expose that property.
            ConflictPhraseTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(PlayScreenModel.Conflict), systemProvider));
            ConflictPhraseTextBlock.TextHorizontalJustification = HorizontalAlignment.Left;
            ConflictPhraseTextBlock.TextVerticalJustfication = VerticalAlignment.Bottom;
            ConflictInfoControl.AddChild(ConflictPhraseTextBlock);

            /// Dialogue Options

            UIControl DialogueOptionsControl = new UIControl(systemProvider);
            DialogueOptionsControl.Width = 0.8f;
            DialogueOptionsControl.Height = 0.4f;
            DialogueOptionsControl.HorizontalAlignment = HorizontalAlignment.Center;
            DialogueOptionsControl.UIStyleVariant = 4;
            DialogueOptionsControl.BackgroundSkinColor = Microsoft.Xna.Framework.Color.LightSteelBlue;
            RootStackPanel.AddChild(DialogueOptionsControl);

            StackPanel DialogueOptionsStackPanel = new StackPanel(systemProvider);
            // nameof keeps only the last identifier, so this path is "ActionList" alone, not a
            // path through LevelModel; the DataContext seen by this stack panel must expose an
            // ActionList property itself.
            DialogueOptionsStackPanel.AddBinding(new DataBinding("ItemsSource", nameof(PlayScreenModel.LevelModel.ActionList), systemProvider));
            // Passing this makes the screen build each item row through ConstructForData.
            DialogueOptionsStackPanel.ItemsSourceTemplate = this;
            DialogueOptionsStackPanel.Direction = StackPanelDirection.Vertical;
            DialogueOptionsStackPanel.StackSpacing = 0.1f;
           
            
            DialogueOptionsControl.AddChild(DialogueOptionsStackPanel);

            PocketGameDeveloper.src.UI.Screens.Modules.ExitButton ExitButton = new PocketGameDeveloper.src.UI.Screens.Modules.ExitButton(systemProvider);
            RootStackPanel.AddChild(ExitButton);

        }

        /// <summary>
        /// Each option button shows the text of its action string.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // A new Button and TextBlock are built on every call, so each item in the list gets
            // its own controls; each button is 0.05 high and 0.2 wide.
            Button DialogueOption = new Button(systemProvider);
            DialogueOption.Height = 0.05f;
            DialogueOption.Width = 0.2f;
            DialogueOption.UIStyleVariant = 2;
            DialogueOption.BackgroundSkinColor = Microsoft.Xna.Framework.Color.DarkGray;
            TextBlock DialogueOptionTextBlock = new TextBlock(systemProvider);
            // The null-conditional call gives a null Text for a null item instead of throwing; for
            // the string actions in ActionList, ToString returns the string itself, so the button
            // shows the action text unchanged.
            DialogueOptionTextBlock.Text = dataContext?.ToString();
            DialogueOption.AddChild(DialogueOptionTextBlock);
            return DialogueOption;
            
        }
    }
}

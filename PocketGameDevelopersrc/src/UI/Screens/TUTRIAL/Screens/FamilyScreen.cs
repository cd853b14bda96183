/*
 * Builds a family view whose widgets bind, by property and method name, to a data context shaped
 * like FamilyModel. Two text blocks show the last name and the member count, and a button invokes
 * ChangeNameToRandom on click. A vertical stack panel builds one PersonListButton for each entry
 * in FamilyMembers. Widgets are placed by hand at Y offsets 0, 0.1, 0.2 and 0.3, each 0.1 tall.
 */
using CaldaTra;
using Microsoft.Xna.Framework;

using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.Engine.Binding;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Structures;
using CaldaTra.Engine.Entities;
using CaldaTra.UI.TemplateBinding;
using CaldaTra.Engine.Referencing;
using PocketGameDeveloper.src.UI.Screens.TUTRIAL.Models;

namespace PocketGameDeveloper.src.UI.Screens.TUTRIAL.Screens
{
    public class FamilyScreen : UIControl
    {
        public FamilyScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 1;
            TextBlock lastNameTextBlock = new TextBlock(systemProvider);
            lastNameTextBlock.Height = 0.1f;
            // Binds the text block's UITextBlockText property to the model's LastName. Using
            // nameof keeps the source name in step if the model property is renamed.
            lastNameTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(FamilyModel.LastName), systemProvider));

            TextBlock memberCountTextBlock = new TextBlock(systemProvider);
            memberCountTextBlock.Height = 0.1f;
            memberCountTextBlock.Y = 0.1f;
            memberCountTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(FamilyModel.MemberCount), systemProvider));

            Button changeNameButton = new Button(systemProvider);
            changeNameButton.Height = 0.1f;
            changeNameButton.Y = 0.2f;
            TextBlock changeNameTextBlock = new TextBlock(systemProvider);
            changeNameTextBlock.Text = "New Name";
            changeNameButton.AddChild(changeNameTextBlock);
            // Ties the button's ButtonClicked event to the context's ChangeNameToRandom method,
            // whose parameters match the click event's sender and ScreenLocationClickedArgs.
            changeNameButton.AddEventBinding(new SimpleEventBinding(nameof(FamilyModel.ChangeNameToRandom), nameof(Button.ButtonClicked), systemProvider));

            StackPanel familyStackPanel = new StackPanel(systemProvider);
            familyStackPanel.Height = 0.1f;
            familyStackPanel.Y = 0.3f;
            familyStackPanel.Direction = StackPanelDirection.Vertical;
            familyStackPanel.AddBinding(new DataBinding("ItemsSource", nameof(FamilyModel.FamilyMembers), systemProvider));
            // Each item in the bound list is turned into a PersonListButton, constructed by
            // reflection on that type.
            familyStackPanel.ItemsSourceTemplate = new UITemplateTypeReflectionConstructor(typeof(PersonListButton), systemProvider);
            
            

            this.AddChild(lastNameTextBlock);
            this.AddChild(memberCountTextBlock);
            this.AddChild(changeNameButton);
            this.AddChild(familyStackPanel);
        }

        /// <summary>
        /// Adds nothing beyond the base update.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
        }
    }
}

/*
 * Builds a clickable row for one PersonModel. Two text blocks, bound by property name, show the
 * first name and the age side by side. A click is routed by name to the model's
 * GoToScreenForThisPerson, which opens a standalone screen for that person. The bindings only name
 * PersonModel members, so the row's DataContext has to expose FirstName, Age and
 * GoToScreenForThisPerson.
 */
using CaldaTra;
using Microsoft.Xna.Framework;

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
using CaldaTra.Engine.Systems;
namespace PocketGameDeveloper.src.UI.Screens.TUTRIAL.Screens
{
    /// <summary>
    /// Row template for a PersonModel: the name takes the left 70% and the age the right 30%.
    /// </summary>
    public class PersonListButton : Button
    {
        public PersonListButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleVariant = 1;


            TextBlock firstNameTextBlock = new TextBlock(systemProvider);
            firstNameTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(PersonModel.FirstName), systemProvider));
            firstNameTextBlock.Width = 0.7f;
            TextBlock ageTextBlock = new TextBlock(systemProvider);
            ageTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(PersonModel.Age), systemProvider));
            ageTextBlock.Width = 0.3f;
            // Starting the age block at X 0.7, where the 0.7-wide name block ends, puts the two
            // side by side; the widths 0.7 and 0.3 add up to 1.
            ageTextBlock.X = 0.7f;
            ageTextBlock.TextColor = Color.Red;

            // A click calls GoToScreenForThisPerson on this row's PersonModel.
            this.AddEventBinding(new SimpleEventBinding(nameof(PersonModel.GoToScreenForThisPerson), nameof(Button.ButtonClicked), systemProvider));

            this.AddChild(firstNameTextBlock);
            this.AddChild(ageTextBlock);

        }
    }
}

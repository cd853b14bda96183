/*
 * Builds the detail view opened from a person row: three centred text blocks, one under another,
 * show the first name, the age in red and the family name of the bound PersonStandaloneModel. The
 * screen has no buttons or event bindings, so it only displays. Its DataContext is set by whoever
 * creates it, as GoToScreenForThisPerson does before adding it to a new UIScreen.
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
    /// Bound to a PersonStandaloneModel. The rows sit at Y 0, 0.2 and 0.4, each 0.2 high.
    /// </summary>
    public class PersonStandaloneScreen : UIControl
    {
        public PersonStandaloneScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 2;

            TextBlock firstNameTextBlock = new TextBlock(systemProvider);
            // The first argument names the TextBlock property to fill and the second the model
            // property; nameof ties the second to PersonStandaloneModel, so renaming that property
            // without updating this line fails to compile.
            firstNameTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(PersonStandaloneModel.FirstName), systemProvider));
            firstNameTextBlock.Width = 0.7f;
            firstNameTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            firstNameTextBlock.Height = 0.2f;

            TextBlock ageTextBlock = new TextBlock(systemProvider);
            ageTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(PersonStandaloneModel.Age), systemProvider));
            ageTextBlock.Width = 0.3f;
            ageTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            ageTextBlock.Height = 0.2f;
            // Y 0.2 equals the name block's height, so the age row starts directly under the name
            // row.
            ageTextBlock.Y = 0.2f;
            // X is set here along with centre alignment; how the two combine depends on the layout
            // code.
            ageTextBlock.X = 0.7f;
            ageTextBlock.TextColor = Color.Red;

            TextBlock familyTextBlock = new TextBlock(systemProvider);
            familyTextBlock.AddBinding(new DataBinding("UITextBlockText", nameof(PersonStandaloneModel.FamilyName), systemProvider));
            familyTextBlock.Width = 0.7f;
            familyTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            familyTextBlock.Height = 0.2f;
            familyTextBlock.Y = 0.4f;

            this.AddChild(firstNameTextBlock);
            this.AddChild(ageTextBlock);
            this.AddChild(familyTextBlock);

        }
    }
}

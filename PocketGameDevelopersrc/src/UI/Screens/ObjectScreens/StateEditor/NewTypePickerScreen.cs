/*
 * Builds a two-column type picker bound to NewTypePickerVM: a title bound to ScreenTitle, a
 * vertical list with one button per entry of Types, and a description panel bound to TypeName and
 * TypeDescription, plus an exit button. The screen is its own template selector, so the list asks
 * ConstructForData to build each row from a TypeSelectorVM.
 */
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor
{
    public class NewTypePickerScreen : UIControl, IUITemplateSelector
    {
        public NewTypePickerScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 1;
            Padding = new Microsoft.Xna.Framework.Vector4(0.02f);
            var titleTextBlock = new TextBlock(systemProvider);
            titleTextBlock.AddBinding(new DataBinding(TextBlock.PropertyNameText, "ScreenTitle", systemProvider));
            AddChild(titleTextBlock);
            StackPanel selectionPanel = new StackPanel(systemProvider);
            selectionPanel.Width = .4f;
            selectionPanel.Height = .8f;
            selectionPanel.Y = .1f;
            // With X 0.05 and width 0.4 the list ends at 0.45, just left of the description
            // panel's X of 0.5.
            selectionPanel.X = .05f;
            selectionPanel.StackSpacing = .01f;
            selectionPanel.Direction = StackPanelDirection.Vertical;
            // Each item of the bound Types list is turned into a row by ConstructForData below.
            selectionPanel.ItemsSourceTemplate = this;
            selectionPanel.AddBinding(new DataBinding(UIControl.PropertyNameItemsSource, "Types", systemProvider));
            AddChild(selectionPanel);

            StackPanel descriptionPanel = new StackPanel(systemProvider);
            descriptionPanel.Width = .45f;
            descriptionPanel.X = .5f;
            descriptionPanel.UIStyleVariant = 2;
            descriptionPanel.Direction = StackPanelDirection.Vertical;
            descriptionPanel.StackSpacing = .01f;
            descriptionPanel.Y = .15f;
            descriptionPanel.Height = .8f;
            // The description panel starts at Y 0.15, below the list's 0.1, and gets its own
            // background color to set it off.
            descriptionPanel.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(57, 65, 75);
            AddChild(descriptionPanel);

            TextBlock typenameText = new TextBlock(systemProvider);
            typenameText.TextHorizontalJustification = CaldaTra.UI.HorizontalAlignment.Center;
            typenameText.Height = .3f;
            typenameText.AddBinding(new DataBinding(TextBlock.PropertyNameText, "TypeName", systemProvider));
            descriptionPanel.AddChild(typenameText);

            TextBlock typedescription = new TextBlock(systemProvider);
            typedescription.Height = .3f;
            typedescription.X = .05f;
            typedescription.Width = .9f;
            typedescription.AllowWordWrap = true;
            typedescription.AddBinding(new DataBinding(TextBlock.PropertyNameText, "TypeDescription", systemProvider));
            descriptionPanel.AddChild(typedescription);

            ExitButton ExitButton = new ExitButton(systemProvider);
            AddChild(ExitButton);
        }

        /// <summary>
        /// Builds one row: a button whose click calls setSelected on the row's data, with the type
        /// name as child 0 and the icon as child 1. NewTypePickerVM.SetSelected later appends the
        /// Go button as child 2, and AnimateGoButton reads that index, so the number and order of
        /// children added here must not change.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var button = new Button(systemProvider);
            button.UIStyleVariant = 3;
            button.Height = .2f;
            button.AddEventBinding(new SimpleEventBinding("setSelected", "ButtonClicked", systemProvider));
            button.AddBinding(new DataBinding(UIControl.PropertyNameUIStyleVariant, "Selected", systemProvider));
            // Index 0 is the Selected binding, the only data binding added to this button; the
            // converter built from 1 and 3 turns the bool into a style variant, where 3 matches
            // the variant the row starts with.
            button.DataBindings[0].DataConverter = new CaldaTra.Engine.Binding.Converters.BoolToIntConverter(1, 3);
            var typename = new TextBlock(systemProvider);
            typename.Width = .5f;
            typename.X = .05f;
            typename.TextVerticalJustfication = VerticalAlignment.Center;
            typename.AddBinding(new DataBinding(TextBlock.PropertyNameText, "TypeName", systemProvider));
            button.AddChild(typename);
            var icon = new SpriteImagePanel(systemProvider);
            icon.Width = .2f;
            icon.X = .8f;
            icon.Height = .8f;
            icon.Y = .1f;
            // The icon image comes from the row's AddImage handle, loaded when the TypeSelectorVM
            // was built.
            icon.AddBinding(new DataBinding(SpriteImagePanel.PropertyNameSpriteImage, "AddImage", systemProvider));
            button.AddChild(icon);
            return button;
        }
    }
}

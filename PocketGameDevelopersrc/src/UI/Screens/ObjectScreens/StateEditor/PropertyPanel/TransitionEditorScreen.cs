/*
 * Builds the full-screen editor for a single transition, which
 * IndividualTransitionVM.EditTransition opens with a TransitionEditorVM as its DataContext. The
 * constructor places a delete button, the transition's icon and name, and a scrolling list of its
 * editable properties on the left. On the right it places a button that shows the target state and
 * starts the state picker. Texts, icons and clicks reach the view model only through binding path
 * strings such as TransitionName, EditableProperties and LaunchStatePicker, so those names must
 * match the model's members. As the item template for the property list, the screen turns each
 * IndividualPropertyVM into a PropertyEvaluatorPanel.
 */
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel
{
    public class TransitionEditorScreen : UIControl, IUITemplateSelector
    {
        public TransitionEditorScreen(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleVariant = 1;

            var deleteTransitionButton = new Button(systemProvider);
            deleteTransitionButton.UIStyleVariant = 3;
            deleteTransitionButton.Width = 0.15f;
            deleteTransitionButton.Height = 0.1f;
            deleteTransitionButton.X = 0.7f;
            deleteTransitionButton.Y = 0.01f;
            // A click calls the view model's DeleteTransition handler, found by name.
            deleteTransitionButton.AddEventBinding(new SimpleEventBinding("DeleteTransition", "ButtonClicked", systemProvider));
            this.AddChild(deleteTransitionButton);

            var deleteTransitionTextBlock = new TextBlock(systemProvider);
            deleteTransitionTextBlock.TextVerticalJustfication = VerticalAlignment.Center;
            deleteTransitionTextBlock.Text = "Delete";
            deleteTransitionButton.AddChild(deleteTransitionTextBlock);

            var iconPanel = new SpriteImagePanel(systemProvider);
            iconPanel.Width = 0.1f;
            iconPanel.Height = 0.1f;
            iconPanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "TransitionIcon", systemProvider));
            this.AddChild(iconPanel);

            //title
            var title = new TextBlock(systemProvider);
            title.TextVerticalJustfication = VerticalAlignment.Center;
            title.AddBinding(new DataBinding("UITextBlockText", "TransitionName", systemProvider));
            title.X = 0.125f;
            title.Height = 0.1f;
            this.AddChild(title);

            // Left column spans x from 0.1 to 0.5 and starts at y 0.125, just below the title row
            // of height 0.1.
            var uiTransitionPropertiesPanel = new ScrollPanel(systemProvider);
            uiTransitionPropertiesPanel.VerticalScrollEnabled = true;
            uiTransitionPropertiesPanel.Width = 0.4f;
            uiTransitionPropertiesPanel.Height = 0.8f;
            uiTransitionPropertiesPanel.Y = 0.125f;
            uiTransitionPropertiesPanel.X = 0.1f;
            this.AddChild(uiTransitionPropertiesPanel);

            var stackPanel = new StackPanel(systemProvider);
            // Auto height lets the stack grow with the number of properties, which gives the
            // scroll panel content to scroll.
            stackPanel.HeightType = DimensionType.Auto;
            stackPanel.Direction = StackPanelDirection.Vertical;
            // With the screen as template, ConstructForData is called for each item in
            // EditableProperties.
            stackPanel.ItemsSourceTemplate = this;
            stackPanel.AddBinding(new DataBinding("ItemsSource", "EditableProperties", systemProvider));

            uiTransitionPropertiesPanel.AddChild(stackPanel);
            //stack panel

            var goToPickerButton = new Button(systemProvider);
            goToPickerButton.UIStyleVariant = 2; //secondary color
            goToPickerButton.BackgroundSkinColor = PocketStyles.IndentedColor;
            goToPickerButton.Width = 0.4f;
            goToPickerButton.Height = 0.8f;
            // Right column spans x from 0.55 to 0.95, beside the property list.
            goToPickerButton.X = 0.55f;
            goToPickerButton.Y = 0.15f;
            // A click anywhere on the right panel runs the view model's LaunchStatePicker handler.
            goToPickerButton.AddEventBinding(new SimpleEventBinding("LaunchStatePicker", "ButtonClicked", systemProvider));
            this.AddChild(goToPickerButton);

            //some text
            var goToPickerButtonText = new TextBlock(systemProvider);
            goToPickerButtonText.Text = "Transition To: ";
            goToPickerButtonText.TextVerticalJustfication = VerticalAlignment.Top;
            goToPickerButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            goToPickerButton.AddChild(goToPickerButtonText);

            // Inner box drawn like a graph node, showing the target state's icon (NodeImage) and
            // its StateName.
            var goToPickerButtonDummyNode = new UIControl(systemProvider);
            goToPickerButtonDummyNode.Width = 0.6f;
            goToPickerButtonDummyNode.Height = 0.4f;
            goToPickerButtonDummyNode.X = 0.2f;
            goToPickerButtonDummyNode.Y = 0.3f;

            goToPickerButtonDummyNode.UIStyleVariant = 2;
            goToPickerButtonDummyNode.BackgroundSkinColor = new Color(41, 128, 185);
            goToPickerButton.AddChild(goToPickerButtonDummyNode);

            var goToPickerButtonIconPanel = new SpriteImagePanel(systemProvider);
            goToPickerButtonIconPanel.Width = 0.3f;
            goToPickerButtonIconPanel.HorizontalAlignment = HorizontalAlignment.Right;
            // Height is worked out from the width instead of from the parent's height.
            goToPickerButtonIconPanel.HeightType = DimensionType.PropToWidth;
            goToPickerButtonIconPanel.Height = 0.3f;
            goToPickerButtonIconPanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "NodeImage", systemProvider));

            goToPickerButtonDummyNode.AddChild(goToPickerButtonIconPanel);

            var goToPickerButtonName = new TextBlock(systemProvider);
            goToPickerButtonName.TextVerticalJustfication = VerticalAlignment.Center;
            goToPickerButtonName.TextHorizontalJustification = HorizontalAlignment.Center;
            goToPickerButtonName.AddBinding(new DataBinding("UITextBlockText", "StateName", systemProvider));

            goToPickerButtonDummyNode.AddChild(goToPickerButtonName);

            var upLeftBg = new PocketGameDeveloper.src.UI.Screens.Modules.ExitButton(systemProvider);
            this.AddChild(upLeftBg);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // Only IndividualPropertyVM items get an editor; any other item gets an empty
            // UIControl, so the list still has a control for it.
            if (dataContext is IndividualPropertyVM)
            {
                return new PropertyEvaluatorPanel(systemProvider);
            }
            else
            {
                return new UIControl(systemProvider);
            }
        }
    }
}

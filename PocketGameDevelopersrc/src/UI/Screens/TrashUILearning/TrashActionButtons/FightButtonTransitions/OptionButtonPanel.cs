using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.FightButtonTransitions
{
    /// <summary>
    /// Vertical list of move buttons for an options screen, built from the AllActions list of the
    /// OptionsModel set as DataContext.
    /// </summary>
    public class OptionButtonPanel : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Holds only the most recently built button; each ConstructForData call replaces it.
        /// </summary>
        private Button NewActionButton;

        public OptionButtonPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Set up the flow panel.
            FlowPanel flowPanel = new FlowPanel(systemProvider);
            flowPanel.Direction = StackPanelDirection.Vertical;

            //hardcoded until I figure out how to do margins and padding
            flowPanel.X = 0.05f;
            flowPanel.WidthType = DimensionType.RelativeToWidth;
            flowPanel.HeightType = DimensionType.Relative;

            //hardcoded until I figure out how to do margins and padding
            flowPanel.HorizontalFlowSpacing = 0.01f;
            flowPanel.VerticalFlowSpacing = 0.05f;

            // Bind the ItemsSource to the AllActions property on the VM.
            flowPanel.AddBinding(new DataBinding("ItemsSource", "AllActions", systemProvider));

            flowPanel.ItemsSourceTemplate = this;
            // Add the FlowPanel to the main panel so that the AllActions is loaded.
            AddChild(flowPanel);

            // Returns a UIControl object that represents representing the visual element that will
            // be rendered for the collection item.
        }
        /// <summary>
        /// The button's DataContext is not set here, so the event bindings below depend on the flow
        /// panel giving each item its data context.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // Create the Option Button.
            NewActionButton = new Button(systemProvider);
            NewActionButton.BackgroundSkinColor = Color.White;
            NewActionButton.Width = 0.85f;
            // At 0.1 high plus 0.05 spacing, about six or seven options fit in the panel.
            NewActionButton.Height = 0.1f;
            NewActionButton.UIStyleVariant = 2;
            // These strings must match the handler method names on OptionButtonModel.
            NewActionButton.AddEventBinding(new SimpleEventBinding("OptionButton_Pressed", "ButtonPressed", systemProvider));
            NewActionButton.AddEventBinding(new SimpleEventBinding("OptionButton_Clicked", "ButtonClicked", systemProvider));

            // Create the Option Button TextBox.
            TextBlock optionText = new TextBlock(systemProvider);
            optionText.TextColor = Color.Black;
            optionText.Width = 2.0f;
            optionText.Height = 2.0f;

            // Bind the Option Button text-box's text to the corresponding option name.
            optionText.AddBinding(new DataBinding("UITextBlockText", "OptionName", systemProvider));

            // Add the Option Button text-box as a child of the Option Button.
            NewActionButton.AddChild(optionText);

            // Return the Option Button.
            return NewActionButton;
        }
    }
}

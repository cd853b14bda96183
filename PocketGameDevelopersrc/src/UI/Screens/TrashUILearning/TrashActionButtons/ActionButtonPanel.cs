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

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons
{
    /// <summary>
    /// Shows the action buttons in a horizontal flow and acts as its own template selector,
    /// building a button for each item in AllActions.
    /// </summary>
    public class ActionButtonPanel : UIControl, IUITemplateSelector
    {
        public ActionButtonPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Set up the flow panel.
            FlowPanel flowPanel = new FlowPanel(systemProvider);
            flowPanel.Direction = StackPanelDirection.Horizontal;
            flowPanel.X = 0.5f;
            flowPanel.Width = 1f;
            flowPanel.HeightType = DimensionType.Relative;

            //hardcoded until I figure out how to do margins and padding
            flowPanel.HorizontalFlowSpacing = 0.01f;
            flowPanel.VerticalFlowSpacing = 0.05f;

            // Bind the ItemsSource to the AllActions property on the VM.
            flowPanel.AddBinding(new DataBinding("ItemsSource", "AllActions", systemProvider));

            // sets itemsource to this object template selector
            flowPanel.ItemsSourceTemplate = this;

            // Add the FlowPanel to the main panel so that the AllActions is loaded.
            AddChild(flowPanel);


            // Returns a UIControl object that represents representing the visual element that will
            // be rendered for the collection item.


        }
        /// <summary>
        /// dataContext is expected to be a BaseActionButtonModel; any other item type makes the
        /// cast throw.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            BaseActionButtonModel model = (BaseActionButtonModel)dataContext;

            // Create the Button.
            Button button = new Button(systemProvider);
            button.BackgroundSkinColor = Color.White;
            // Four buttons at 0.24 wide plus 0.01 spacing fill roughly one row of the panel.
            button.Width = 0.24f;
            button.Height = 0.45f;
            button.UIStyleVariant = 2;
            // The event bindings name handler methods on the button's DataContext, so these
            // strings must match the method names in BaseActionButtonModel.
            button.AddEventBinding(new SimpleEventBinding("ActionButton_Pressed", "ButtonPressed", systemProvider));
            button.AddEventBinding(new SimpleEventBinding("ActionButton_Clicked", "ButtonClicked", systemProvider));



            // Bind the VM to the button so that we can respond to interactions by the user.
            button.DataContext = model;

            // Create a TextBlock to use to show the name of the action.
            TextBlock text = new TextBlock(systemProvider);
            text.TextColor = Color.Black;
            text.Width = 2.0f;
            text.Height = 2.0f;

            // Bind the text of the TextBlock to the name of the action
            text.AddBinding(new DataBinding("UITextBlockText", "ActionName", systemProvider));

            // Add the TextBlock as a child to the button.
            button.AddChild(text);


            return button;
        }
    }
}

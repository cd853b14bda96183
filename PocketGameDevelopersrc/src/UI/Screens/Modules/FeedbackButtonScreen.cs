using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The "Feedback" button, bound to a FeedbackViewModel; its caller sets size and place.
    /// </summary>
    public class FeedbackButtonScreen : UIControl
    {
        public FeedbackButtonScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            Button button = new Button(systemProvider);
            button.UIStyleVariant = 3;
            // Both press and click are forwarded to the DataContext by the names "ButtonPressed"
            // and "FeedbackButton_ButtonClicked", which must exist there.
            button.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            button.AddEventBinding(new SimpleEventBinding("FeedbackButton_ButtonClicked", "ButtonClicked", systemProvider));
            this.AddChild(button);

            TextBlock text = new TextBlock(systemProvider);
            text.Text = "Feedback";
            text.TextHorizontalJustification = HorizontalAlignment.Center;
            text.TextVerticalJustfication = VerticalAlignment.Center;
            button.AddChild(text);
        }
    }
}

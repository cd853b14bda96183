using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// First-run consent popup for a PrivacyInfoVM: the question, Yes and No, and a link to the
    /// privacy policy.
    /// </summary>
    public class PrivacyInfoPopup : UIControl
    {
        public PrivacyInfoPopup(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIControl fade = new UIControl(systemProvider);
            fade.UIStyleVariant = 4;
            this.AddChild(fade);

            // The sizes 0.1 + 0.8 + 0.1 across and 0.2 + 0.6 + 0.2 down leave equal margins around
            // the container.
            UIControl container = new UIControl(systemProvider);
            container.Width = 0.8f;
            container.Height = 0.6f;
            container.X = 0.1f;
            container.Y = 0.2f;
            container.UIStyleVariant = 1;
            this.AddChild(container);

            TextBlock question = new TextBlock(systemProvider);
            question.Text = "Can we collect crash reports and usage data to fix bugs and make the app better?";
            question.X = 0.05f;
            question.Width = 0.9f;
            question.Height = 0.5f;
            question.AllowWordWrap = true;
            question.TextHorizontalJustification = HorizontalAlignment.Center;
            question.TextVerticalJustfication = VerticalAlignment.Center;
            container.AddChild(question);

            // Three 0.3-wide buttons at 0.05, 0.35 and 0.65 meet edge to edge and end at 0.95,
            // matching the question's 0.05 side margins.
            container.AddChild(CreateButton("No", "NoButton_ButtonClicked", 0.05f, systemProvider));
            container.AddChild(CreateButton("Privacy Policy", "PrivacyInfoButton_ButtonClicked", 0.35f, systemProvider));
            container.AddChild(CreateButton("Yes", "YesButton_ButtonClicked", 0.65f, systemProvider));
        }

        /// <summary>
        /// handlerName names the method called on the data context when the button is clicked, so
        /// it must match a method there, such as YesButton_ButtonClicked.
        /// </summary>
        private Button CreateButton(string text, string handlerName, float x, ISystemProvider systemProvider)
        {
            Button button = new Button(systemProvider);
            button.X = x;
            // Y 0.6 puts the buttons under the question, which ends at 0.5. With height 0.3 they
            // end at 0.9.
            button.Y = 0.6f;
            button.Width = 0.3f;
            button.Height = 0.3f;
            button.UIStyleVariant = 3;
            button.AddEventBinding(new SimpleEventBinding(handlerName, "ButtonClicked", systemProvider));

            TextBlock buttonText = new TextBlock(systemProvider);
            buttonText.Text = text;
            buttonText.TextHorizontalJustification = HorizontalAlignment.Center;
            buttonText.TextVerticalJustfication = VerticalAlignment.Center;
            button.AddChild(buttonText);

            return button;
        }
    }
}

using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Tutorial pages: the bound title and picture of a TutorialScreenModel with previous and next
    /// buttons, and the close button.
    /// </summary>
    public class TutorialScreen : UIControl
    {
        public TutorialScreen(TutorialScreenModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleVariant = 1;

            TextBlock title = new TextBlock(systemProvider);
            title.AddBinding(new DataBinding("UITextBlockText", "PageTitle", systemProvider));
            title.Y = 0.02f;
            title.Height = 0.1f;
            title.TextHorizontalJustification = HorizontalAlignment.Center;
            this.AddChild(title);

            // model is read only here, for the first page's picture. Later pages arrive through
            // the PageImage binding on the data context.
            ImagePanel picture = new ImagePanel(model.PageImage, systemProvider);
            picture.AddBinding(new DataBinding(ImagePanel.PropertyNameImage, "PageImage", systemProvider));
            picture.X = 0.15f;
            picture.Y = 0.15f;
            picture.Width = 0.7f;
            picture.Height = 0.8f;
            this.AddChild(picture);

            // The arrows span 0.02 to 0.13 and 0.87 to 0.98, clear of the picture at 0.15 to 0.85,
            // and sit at Y 0.45 to 0.6.
            this.AddChild(CreateButton("<", "PreviousButton_ButtonClicked", 0.02f, systemProvider));
            this.AddChild(CreateButton(">", "NextButton_ButtonClicked", 0.87f, systemProvider));

            this.AddChild(new ExitButton(systemProvider));
        }

        /// <summary>
        /// clickedHandler must name a method on the data context, here NextButton_ButtonClicked or
        /// PreviousButton_ButtonClicked of TutorialScreenModel.
        /// </summary>
        private Button CreateButton(string text, string clickedHandler, float x, ISystemProvider systemProvider)
        {
            Button button = new Button(systemProvider);
            button.X = x;
            button.Y = 0.45f;
            button.Width = 0.11f;
            button.Height = 0.15f;
            button.UIStyleVariant = 3;
            button.AddEventBinding(new SimpleEventBinding(clickedHandler, "ButtonClicked", systemProvider));

            TextBlock buttonText = new TextBlock(systemProvider);
            buttonText.Text = text;
            buttonText.TextHorizontalJustification = HorizontalAlignment.Center;
            buttonText.TextVerticalJustfication = VerticalAlignment.Center;
            button.AddChild(buttonText);

            return button;
        }
    }
}

using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Yes/No question popup for a ConfirmActionVM: the bound question, a "No" button and a
    /// "Yes" button carrying the bound affirmative icon.
    /// </summary>
    public class ConfirmActionScreen : UIControl
    {
        /// <summary>
        /// A fade layer sits under a box 0.8 by 0.5 at (0.1, 0.25), which centres it: 0.1 + 0.8 +
        /// 0.1 = 1 and 0.25 + 0.5 + 0.25 = 1.
        /// </summary>
        public ConfirmActionScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIControl fade = new UIControl(systemProvider);
            fade.UIStyleVariant = 4;
            this.AddChild(fade);

            UIControl container = new UIControl(systemProvider);
            container.Width = 0.8f;
            container.Height = 0.5f;
            container.X = 0.1f;
            container.Y = 0.25f;
            container.UIStyleVariant = 1;
            this.AddChild(container);

            TextBlock question = new TextBlock(systemProvider);
            // "Question", "AffirmativeIcon" and the two click handler names are looked up on the
            // DataContext by name, so they must match the view model's members.
            question.AddBinding(new DataBinding("UITextBlockText", "Question", systemProvider));
            question.Width = 0.6f;
            question.Height = 0.6f;
            question.HorizontalAlignment = HorizontalAlignment.Center;
            question.AllowWordWrap = true;
            container.AddChild(question);

            Button yes = new Button(systemProvider);
            yes.Width = 0.3f;
            yes.Height = 0.3f;
            yes.Y = 0.6f;
            // Yes sits at X 0.6 and No at X 0.1, both 0.3 wide, leaving a 0.2 gap with No on the
            // left.
            yes.X = 0.6f;
            yes.UIStyleVariant = 3;
            yes.AddEventBinding(new SimpleEventBinding("ConfirmDelete_ButtonClicked", "ButtonClicked", systemProvider));
            container.AddChild(yes);

            SpriteImagePanel yesIcon = new SpriteImagePanel(systemProvider);
            yesIcon.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "AffirmativeIcon", systemProvider));
            yesIcon.ImageColor = PocketStyles.AffirmativeActionColor;
            // The icon takes the left quarter of the button, and the "Yes" text starts at X 0.3
            // beside it.
            yesIcon.X = 0.1f;
            yesIcon.Y = 0.1f;
            yesIcon.Width = 0.25f;
            yesIcon.Height = 0.8f;
            yes.AddChild(yesIcon);

            TextBlock yesText = new TextBlock(systemProvider);
            yesText.Text = "Yes";
            yesText.X = 0.3f;
            yesText.Width = 0.7f;
            yesText.TextHorizontalJustification = HorizontalAlignment.Center;
            yesText.TextVerticalJustfication = VerticalAlignment.Center;
            yes.AddChild(yesText);

            Button no = new Button(systemProvider);
            no.Width = 0.3f;
            no.Height = 0.3f;
            no.Y = 0.6f;
            no.X = 0.1f;
            no.UIStyleVariant = 3;
            // Only No gets a fixed light grey background; Yes keeps the style variant's colour.
            no.BackgroundSkinColor = new Color(230, 230, 230, 255);
            no.AddEventBinding(new SimpleEventBinding("DontDeleteButton_ButtonClicked", "ButtonClicked", systemProvider));
            container.AddChild(no);

            TextBlock noText = new TextBlock(systemProvider);
            noText.Text = "No";
            noText.TextHorizontalJustification = HorizontalAlignment.Center;
            noText.TextVerticalJustfication = VerticalAlignment.Center;
            no.AddChild(noText);
        }
    }
}

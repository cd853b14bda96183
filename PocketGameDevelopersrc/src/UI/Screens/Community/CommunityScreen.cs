using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Community
{
    /// <summary>
    /// The news page: a scrolling list of the CommunityModel's Updates, one button per post.
    /// </summary>
    public class CommunityScreen : UIControl, IUITemplateSelector
    {
        private ExitButton exitButton;

        /// <summary>
        /// Lays out the feed page. The data context must expose an "Updates" list, and each entry
        /// becomes one post button through ConstructForData.
        /// </summary>
        public CommunityScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleVariant = 1;

            TextBlock title = new TextBlock(systemProvider);
            title.Text = "News!";
            title.Y = 0.01f;
            title.Height = 0.1f;
            title.TextHorizontalJustification = HorizontalAlignment.Center;
            title.TextVerticalJustfication = VerticalAlignment.Center;
            this.AddChild(title);

            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.X = 0.1f;
            scrollPanel.Y = 0.15f;
            scrollPanel.Width = 0.8f;
            scrollPanel.Height = 0.8f;
            this.AddChild(scrollPanel);

            StackPanel feed = new StackPanel(systemProvider);
            // Auto height lets the stack grow with the number of posts, so the scroll panel has
            // content taller than itself to scroll.
            feed.HeightType = DimensionType.Auto;
            feed.StackSpacing = 0.01f;
            feed.Direction = StackPanelDirection.Vertical;
            feed.AddBinding(new DataBinding("ItemsSource", "Updates", systemProvider));
            // This screen is the item template, so ConstructForData is called once for every entry
            // of Updates.
            feed.ItemsSourceTemplate = this;
            scrollPanel.AddChild(feed);

            exitButton = new ExitButton(systemProvider);
            this.AddChild(exitButton);
        }

        /// <summary>
        /// The close button hands the opener back the intent the page was opened with, so the
        /// opening screen knows the news were seen.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            exitButton.ReturnIntent = intent;
            base.TransitionedToWithIntent(intent, screenManager);
        }

        /// <summary>
        /// The bindings below resolve against the entry, so its type must provide Icon, Title,
        /// Description and the ButtonPressed and LinkButton_ButtonClicked handlers.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button post = new Button(systemProvider);
            post.Height = 0.25f;
            // Variant 3 is also the look LinkButton_ButtonClicked sets back after a tap.
            post.UIStyleVariant = 3;
            post.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            post.AddEventBinding(new SimpleEventBinding("LinkButton_ButtonClicked", "ButtonClicked", systemProvider));

            SpriteImagePanel icon = new SpriteImagePanel(systemProvider);
            icon.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "Icon", systemProvider));
            icon.X = 0.02f;
            icon.Y = 0.1f;
            icon.Width = 0.15f;
            icon.Height = 0.8f;
            post.AddChild(icon);

            TextBlock title = new TextBlock(systemProvider);
            title.AddBinding(new DataBinding("UITextBlockText", "Title", systemProvider));
            // X starts at 0.2 to clear the icon, which spans 0.02 to 0.17 of the post's width.
            title.X = 0.2f;
            title.Width = 0.78f;
            title.Height = 0.3f;
            title.TextVerticalJustfication = VerticalAlignment.Center;
            post.AddChild(title);

            TextBlock description = new TextBlock(systemProvider);
            description.AddBinding(new DataBinding("UITextBlockText", "Description", systemProvider));
            description.X = 0.2f;
            // The title takes the top 0.3 of the post and the text the remaining 0.7 below it.
            description.Y = 0.3f;
            description.Width = 0.78f;
            description.Height = 0.7f;
            description.AllowWordWrap = true;
            post.AddChild(description);

            return post;
        }
    }
}

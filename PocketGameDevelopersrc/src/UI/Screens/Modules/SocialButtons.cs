using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Row of social icon buttons (Discord, Reddit, Twitter) bound to a SocialMediaStackViewModel.
    /// </summary>
    public class SocialButtons : UIControl
    {
        public SocialButtons(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.Width = 0.24f;
            this.Height = 0.125f;

            StackPanel stack = new StackPanel(systemProvider);
            stack.Direction = StackPanelDirection.Horizontal;
            // Three 0.3-wide buttons with two 0.02 gaps take 0.94 of the row.
            stack.StackSpacing = 0.02f;
            this.AddChild(stack);

            stack.AddChild(CreateButton("discord", "DiscordButton_ButtonClicked", systemProvider));
            stack.AddChild(CreateButton("reddit", "RedditButton_ButtonClicked", systemProvider));
            stack.AddChild(CreateButton("twitter", "TwitterButton_ButtonClicked", systemProvider));
        }

        private Button CreateButton(string iconName, string clickedHandler, ISystemProvider systemProvider)
        {
            Button button = new Button(systemProvider);
            button.Width = 0.3f;
            button.UIStyleVariant = 3;
            button.AddEventBinding(new SimpleEventBinding(clickedHandler, "ButtonClicked", systemProvider));

            // iconName doubles as the asset's special name, so the icon assets must be named
            // "discord", "reddit" and "twitter".
            SpriteImagePanel icon = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconName), systemProvider);
            // A 0.1 inset on each side with 0.8 size centres the icon in the button.
            icon.X = 0.1f;
            icon.Y = 0.1f;
            icon.Width = 0.8f;
            icon.Height = 0.8f;
            button.AddChild(icon);

            return button;
        }
    }
}

using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Opens the studio's community pages from the social buttons on the start screen.
    /// </summary>
    public class SocialMediaStackViewModel : BasePropertyChangeNotifier
    {
        // Placeholder addresses: the real community pages are not named anywhere in the code.
        private const string DiscordUrl = "https://www.gamestudio.example/discord";
        private const string RedditUrl = "https://www.gamestudio.example/reddit";
        private const string TwitterUrl = "https://www.gamestudio.example/twitter";

        private ISystemProvider systemProvider;

        public SocialMediaStackViewModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        public void DiscordButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            OpenLink(sender, DiscordUrl);
        }

        public void RedditButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            OpenLink(sender, RedditUrl);
        }

        public void TwitterButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            OpenLink(sender, TwitterUrl);
        }

        /// <summary>
        /// A failure to open the page is shown as the missing-app message, as featureProgressNode
        /// does.
        /// </summary>
        private void OpenLink(object sender, string link)
        {
            try
            {
                systemProvider.GetSystem<IFileSystemAccessor>().NavigateToUrl(link);
            }
            catch (Exception)
            {
                GenericPopupWindow warning = new GenericPopupWindow("It looks like you don't have that app installed on your device." +
                    Environment.NewLine + "You will need to download it before this will work.", systemProvider);
                ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(warning);
            }
        }
    }
}

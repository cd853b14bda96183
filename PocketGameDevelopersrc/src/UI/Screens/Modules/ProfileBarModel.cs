using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Backs the profile bar at the top of the start and picker screens: the display name and
    /// profile image the profile screen stores in local stats.
    /// </summary>
    public class ProfileBarModel : BasePropertyChangeNotifier
    {
        private string userDisplayName;

        public string UserDisplayName
        {
            get { return this.userDisplayName; }
            set { this.userDisplayName = value; this.NotifyPropertyChange("UserDisplayName"); }
        }

        private ObjectHandle<SpriteImage> userProfileImage;

        public ObjectHandle<SpriteImage> UserProfileImage
        {
            get { return this.userProfileImage; }
            set { this.userProfileImage = value; this.NotifyPropertyChange("UserProfileImage"); }
        }

        public ProfileBarModel(ISystemProvider systemProvider)
        {
            // Same stat keys as ProfileViewModel, so the bar shows what the profile saved.
            this.UserDisplayName = PocketDevStats.GetStatString("username_sadfkjahsdflk", systemProvider);

            // Without a saved image the bar shows the default profile picture.
            string imageKey = PocketDevStats.GetStatString("profileimg_sdfkjhkdjsfhdf", systemProvider) ?? "cowProfile";
            this.UserProfileImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(imageKey);
        }
    }
}

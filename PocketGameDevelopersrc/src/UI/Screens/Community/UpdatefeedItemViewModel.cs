using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Community
{
    /// <summary>
    /// One post of the community feed: title, text, icon (a sprite special name) and an optional
    /// link that a tap opens in the browser.
    /// </summary>
    public class UpdatefeedItemViewModel : BasePropertyChangeNotifier
    {
        private ISystemProvider systemProvider;
        private CommunityModel parent;

        private string title;
        public string Title { get { return title; } set { title = value; NotifyPropertyChange("Title"); } }

        private string description;
        public string Description { get { return description; } set { description = value; NotifyPropertyChange("Description"); } }

        private string link;
        public string Link { get { return link; } set { link = value; NotifyPropertyChange("Link"); } }

        private ObjectHandle<SpriteImage> icon;
        public ObjectHandle<SpriteImage> Icon { get { return icon; } set { icon = value; NotifyPropertyChange("Icon"); } }

        public UpdatefeedItemViewModel(string title, string description, string iconName, string link, CommunityModel parent, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.parent = parent;
            this.Title = title;
            this.Description = description;
            this.Link = link;
            // The icon is looked up by special name once, here. Later changes to the name are not
            // possible, only a new handle through Icon.
            this.Icon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconName);
        }

        /// <summary>
        /// Restores the look the parent's ButtonPressed changed and opens the post's link.
        /// </summary>
        public void LinkButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ((Button)sender).UIStyleVariant = 3;

            // A post with a null or empty link still gets its look restored but opens nothing.
            if (string.IsNullOrEmpty(Link))
            {
                return;
            }

            systemProvider.GetSystem<IFileSystemAccessor>().NavigateToUrl(Link);
        }

        public void ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // The press is handled by the parent model; the click handler above undoes the style
            // it sets.
            parent.ButtonPressed(sender, e);
        }
    }
}

using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The profile bar: profile picture and display name, bound to a ProfileBarModel.
    /// </summary>
    public class ProfileBarScreen : UIControl
    {
        public ProfileBarScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            // The bar spans X 0.3 to 0.6 and Y 0.01 to 0.135.
            this.X = 0.3f;
            this.Y = 0.01f;
            this.Width = 0.3f;
            this.Height = 0.125f;
            this.UIStyleVariant = 2;

            ObjectHandle<SpriteImage> background = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("profile_background");
            SpriteImagePanel backgroundPanel = new SpriteImagePanel(background, systemProvider);
            backgroundPanel.X = 0.02f;
            backgroundPanel.Y = 0.1f;
            backgroundPanel.Width = 0.25f;
            backgroundPanel.Height = 0.8f;
            this.AddChild(backgroundPanel);

            SpriteImagePanel profileImage = new SpriteImagePanel(systemProvider);
            // The picture comes only from UserProfileImage on the data context. As a child of
            // backgroundPanel it sits inside the background frame.
            profileImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "UserProfileImage", systemProvider));
            backgroundPanel.AddChild(profileImage);

            TextBlock displayName = new TextBlock(systemProvider);
            displayName.AddBinding(new DataBinding("UITextBlockText", "UserDisplayName", systemProvider));
            // The name starts at 0.3, just past the background panel's right edge at 0.27, and
            // ends at 0.98.
            displayName.X = 0.3f;
            displayName.Width = 0.68f;
            displayName.TextHorizontalJustification = HorizontalAlignment.Center;
            displayName.TextVerticalJustfication = VerticalAlignment.Center;
            this.AddChild(displayName);
        }
    }
}

/*
 * Builds a four-button context menu as a UI control, placing one round button near each corner.
 * Every button is a fixed-size Button holding two SpriteImagePanel children: a circle-border
 * sprite filling the button and an icon sprite inset within it. Sprites come from the asset cache
 * system, which is obtained from the system provider when the panel is built. The buttons are
 * public fields so the owning screen can attach behaviour and change visibility; the lower-right
 * one starts hidden while the other three start visible.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule
{
    public class ContextMenuPanel : UIControl
    {
        /// <summary>
        /// Taken from the system provider once in the constructor and used for every sprite lookup
        /// below.
        /// </summary>
        private IAssetCacheSystem assetCache;

        /// <summary>
        /// Corner buttons, laid out only in the constructor; callers reach them directly to wire up
        /// actions or toggle IsVisible.
        /// </summary>
        public Button upperLeftButton;
        public Button upperRightButton;
        public Button lowerLeftButton;
        public Button lowerRightButton;

        public ContextMenuPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // The upper-left button keeps the default X and Y, so it sits at the panel's origin
            // corner; HeightType is set to Width so its 0.3 height is taken on the same basis as
            // its 0.3 width.
            upperLeftButton = new Button(systemProvider);
            upperLeftButton.Width = 0.3f;
            upperLeftButton.Height = 0.3f;
            upperLeftButton.HeightType = DimensionType.Width;
            upperLeftButton.UIStyleVariant = 0;
            upperLeftButton.IsVisible = true;
            AddChild(upperLeftButton);

            var circleBorderImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("sprTool_circle_border");
            // Each button gets its own new border panel rather than sharing one panel across
            // parents.
            var circleBorderImagePanel = new SpriteImagePanel(circleBorderImage, systemProvider);
            upperLeftButton.AddChild(circleBorderImagePanel);

            var editTextImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("lvlTool_editText");
            var editTextImagePanel = new SpriteImagePanel(editTextImage, systemProvider);
            // The icon is inset: a 0.125 margin, plus a 0.75 width, plus a 0.125 margin adds up to
            // 1, so it sits centred horizontally inside the border.
            editTextImagePanel.Width = 0.75f;
            editTextImagePanel.X = 0.125f;
            upperLeftButton.AddChild(editTextImagePanel);

            upperRightButton = new Button(systemProvider);
            upperRightButton.Width = 0.3f;
            upperRightButton.Height = 0.3f;
            upperRightButton.HeightType = DimensionType.Width;
            // An X of 0.95 moves this button toward the opposite side; the lower buttons do the
            // same with Y.
            upperRightButton.X = 0.95f;
            upperRightButton.UIStyleVariant = 0;
            upperRightButton.IsVisible = true;
            AddChild(upperRightButton);

            circleBorderImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("sprTool_circle_border");
            circleBorderImagePanel = new SpriteImagePanel(circleBorderImage, systemProvider);
            upperRightButton.AddChild(circleBorderImagePanel);

            var trashImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("trash");
            var trashImagePanel = new SpriteImagePanel(trashImage, systemProvider);
            trashImagePanel.Width = 0.75f;
            trashImagePanel.X = 0.125f;
            upperRightButton.AddChild(trashImagePanel);

            lowerLeftButton = new Button(systemProvider);
            lowerLeftButton.Width = 0.3f;
            lowerLeftButton.Height = 0.3f;
            lowerLeftButton.HeightType = DimensionType.Width;
            lowerLeftButton.Y = 0.95f;
            lowerLeftButton.UIStyleVariant = 0;
            lowerLeftButton.IsVisible = true;
            AddChild(lowerLeftButton);

            circleBorderImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("sprTool_circle_border");
            circleBorderImagePanel = new SpriteImagePanel(circleBorderImage, systemProvider);
            lowerLeftButton.AddChild(circleBorderImagePanel);

            trashImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("trash");
            trashImagePanel = new SpriteImagePanel(trashImage, systemProvider);
            trashImagePanel.Width = 0.75f;
            trashImagePanel.X = 0.125f;
            lowerLeftButton.AddChild(trashImagePanel);

            lowerRightButton = new Button(systemProvider);
            lowerRightButton.Width = 0.3f;
            lowerRightButton.Height = 0.3f;
            lowerRightButton.HeightType = DimensionType.Width;
            lowerRightButton.Y = 0.95f;
            lowerRightButton.X = 0.95f;
            lowerRightButton.UIStyleVariant = 0;
            // The lower-right button with the icon_folderMove sprite starts hidden, unlike the
            // other three, and shows only once outside code sets IsVisible to true.
            lowerRightButton.IsVisible = false;
            AddChild(lowerRightButton);

            circleBorderImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("sprTool_circle_border");
            circleBorderImagePanel = new SpriteImagePanel(circleBorderImage, systemProvider);
            lowerRightButton.AddChild(circleBorderImagePanel);

            var folderMoveImage = assetCache.LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("icon_folderMove");
            var folderMoveImagePanel = new SpriteImagePanel(folderMoveImage, systemProvider);
            folderMoveImagePanel.Width = 0.75f;
            folderMoveImagePanel.X = 0.125f;
            lowerRightButton.AddChild(folderMoveImagePanel);
        }
    }
}

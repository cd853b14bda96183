using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules.RatingModule
{
    /// <summary>
    /// One star of the survey's star row: shows the "star" sprite when filled and "star_empty"
    /// otherwise, and a click flips between the two.
    /// </summary>
    class StarRatingButton : Button
    {
        IAssetCacheSystem assetCache;
        SpriteImagePanel starImage;
        bool isFilled;

        public StarRatingButton(ISystemProvider systemProvider, bool isFilled) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            this.isFilled = isFilled;

            starImage = new SpriteImagePanel(systemProvider);
            AddChild(starImage);
            ShowStar();

            ButtonClicked += StarRatingButton_ButtonClicked;
        }

        private void StarRatingButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            isFilled = !isFilled;
            ShowStar();
        }

        private void ShowStar()
        {
            starImage.SpriteImage = assetCache.LoadAssetBySpecialName<SpriteImage>(isFilled ? "star" : "star_empty");
        }
    }
}

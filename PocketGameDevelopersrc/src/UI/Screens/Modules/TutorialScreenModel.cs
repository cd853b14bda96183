using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Pages through the app's tutorial pictures (level editor, sprite editor), one title and
    /// picture at a time.
    /// </summary>
    public class TutorialScreenModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// pageTitles and pageImages are read by the same index and must stay the same length. The
        /// page count comes from pageTitles.
        /// </summary>
        private static readonly string[] pageTitles = { "Making levels", "Drawing sprites" };

        private static readonly string[] pageImages = { "tutLevelEdit", "tutSpriteImage" };

        private IAssetCacheSystem assetCache;

        private int currentPage;

        private string pageTitle;
        public string PageTitle { get { return pageTitle; } set { pageTitle = value; NotifyPropertyChange("PageTitle"); } }

        private ObjectHandle<STexture> pageImage;
        public ObjectHandle<STexture> PageImage { get { return pageImage; } set { pageImage = value; NotifyPropertyChange("PageImage"); } }

        public TutorialScreenModel(ISystemProvider systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            // Page 0 is shown at once, so both properties hold a value from construction on.
            ShowPage(0);
        }

        public void NextButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // This wraps from the last page to the first: with two pages, page 1 goes to 0.
            ShowPage((currentPage + 1) % pageTitles.Length);
        }

        public void PreviousButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Length is added before subtracting so the remainder is never negative. From page 0,
            // (0 + 2 - 1) % 2 = 1.
            ShowPage((currentPage + pageTitles.Length - 1) % pageTitles.Length);
        }

        private void ShowPage(int page)
        {
            currentPage = page;
            PageTitle = pageTitles[page];
            PageImage = assetCache.LoadAssetBySpecialName<STexture>(pageImages[page]);
        }
    }
}

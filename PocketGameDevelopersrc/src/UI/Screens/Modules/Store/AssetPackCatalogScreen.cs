/*
 * Builds a store catalog of asset packs: a scrolling screen whose vertical stack panel is bound to
 * a list of pack view models, with one item control per pack. AssetPackCatalogViewModel fetches
 * the catalog and each pack's localized name and description from the cloud asset pack cache. It
 * then adds all item view models to CatalogItems at once through the threading sync system. Each
 * AssetPackItemViewModel separately loads its preview PNG into a texture and sets the texture and
 * its full-size source rectangle the same way. Clicking an item's button is bound to HandleClick,
 * which asks the cache for the pack's local download path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Referencing;
using CaldaTra.Threading;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.AssetPacks;
using CaldaTra.Structures;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Themes;

namespace PocketGameDeveloper.src.UI.Screens.Modules.Store
{
    public class AssetPackCatalogScreen : UIControl, IUITemplateSelector
    {
        public AssetPackCatalogScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            UIStyleVariant = (int)DefaultThemeDesigns.DropShadow;
            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.HorizontalScrollEnabled = false;
            scrollPanel.VerticalScrollEnabled = true;

            StackPanel sp = new StackPanel(systemProvider);
            sp.Direction = StackPanelDirection.Vertical;
            sp.HeightType = DimensionType.Content;
            // Binds the stack panel's ItemsSource to the data context's CatalogItems. This screen
            // is its own template selector, so ConstructForData builds the control for each entry.
            sp.AddBinding(new DataBinding("ItemsSource", "CatalogItems", systemProvider));
            sp.ItemsSourceTemplate = this;

            scrollPanel.AddChild(sp);
            this.AddChild(scrollPanel);
        }

        /// <summary>
        /// Every entry gets a new AssetPackItemControl whatever the dataContext is. The control
        /// reads its values through its own bindings, not from this argument.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            return new AssetPackItemControl(systemProvider);
        }
    }

    public class AssetPackItemControl : UIControl
    {
        public AssetPackItemControl(ISystemProvider systemProvider) : base(systemProvider)
        {
            // The card height is 0.4. Inside it, the name, description and preview heights of 0.3,
            // 0.3 and 0.4 add up to 1.0.
            this.Height = 0.4f;
            this.UIStyleVariant = (int)DefaultThemeDesigns.RoundedWhite;
            Button itemButton = new Button(systemProvider);
            // Routes the button's ButtonClicked event to HandleClick on the bound view model, so
            // clicking anywhere on the button starts the download lookup.
            itemButton.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
            this.AddChild(itemButton);

            StackPanel sp = new StackPanel(systemProvider);
            sp.Direction = StackPanelDirection.Vertical;
            itemButton.AddChild(sp);

            TextBlock textPackName = new TextBlock(systemProvider);
            textPackName.AddBinding(new DataBinding("UITextBlockText", "PackName", systemProvider));
            textPackName.Height = 0.3f;
            sp.AddChild(textPackName);

            TextBlock textPackDescription = new TextBlock(systemProvider);
            textPackDescription.AddBinding(new DataBinding("UITextBlockText", "PackDescription", systemProvider));
            textPackDescription.Height = 0.3f;
            sp.AddChild(textPackDescription);

            ImagePanel packImagePanel = new ImagePanel(systemProvider);
            packImagePanel.AddBinding(new DataBinding("UIImagePanelImage", "PreviewTexture", systemProvider));
            // The texture and the source rectangle are bound separately. The view model sets both
            // together, with the rectangle covering the whole texture.
            packImagePanel.AddBinding(new DataBinding("UIImageSource", "PreviewSource", systemProvider));
            packImagePanel.Height = 0.4f;
            packImagePanel.ImageFillOptions = AspectRatioFillOptions.MinimumUntilAspectMatch;
            sp.AddChild(packImagePanel);
        }
    }

    public class AssetPackCatalogViewModel : BasePropertyChangeNotifier
    {
        private NotifyingList<AssetPackItemViewModel> catalogItems;
        public NotifyingList<AssetPackItemViewModel> CatalogItems
        {
            get { return catalogItems; }
            set { catalogItems = value; NotifyPropertyChange("CatalogItems"); }
        }

        ISystemProvider systemProvider;
        /// <summary>
        /// Starts PullCatalogValues without awaiting it, so the constructor returns with an empty
        /// CatalogItems that fills in later.
        /// </summary>
        public AssetPackCatalogViewModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            CatalogItems = new NotifyingList<AssetPackItemViewModel>();

            PullCatalogValues();
        }

        private async Task PullCatalogValues()
        {
            var cloud = this.systemProvider.GetSystem<ICloudServiceSystem>();
            var assetPackCache = cloud.AssetPackCache;
            // Reads the catalog with PersistentLocal as the requested minimum cache level and
            // requires a logged-in user. On failure the method returns and CatalogItems stays
            // empty.
            var catalog = await assetPackCache.GetAssetPackCatalog(RequestedMinimumCacheLevel.PersistentLocal, LoginBehavior.RequireLoggedIn, null);

            List<AssetPackItemViewModel> items = new List<AssetPackItemViewModel>();
            if (!catalog.WasSuccess) { return; }
            // Each pack costs two awaited lookups in sequence, name then description, so packs are
            // processed one after another.
            foreach(var item in catalog.Result.AllAssetPacks)
            {
                var tryGetName = await assetPackCache.GetLocalizedString(item.FriendlyNameKey, RequestedMinimumCacheLevel.PersistentLocal, LoginBehavior.RequireLoggedIn, null, null);
                var tryGetDescription = await assetPackCache.GetLocalizedString(item.DescriptionKey, RequestedMinimumCacheLevel.PersistentLocal, LoginBehavior.RequireLoggedIn, null, null);

                string name = string.Empty;
                string description = string.Empty;

                // A failed lookup logs a warning with the key and substitutes placeholder text, so
                // the pack is still listed without its localized strings.
                if (!tryGetName.WasSuccess) { 
                    this.systemProvider.GetSystem<ILogSystem>().LogWarning("Failed to find localized string for key {0}", item.FriendlyNameKey);
                    name = "NAME MISSING";
                }
                else
                {
                    name = tryGetName.Result;
                }

                if (!tryGetDescription.WasSuccess) {
                    this.systemProvider.GetSystem<ILogSystem>().LogWarning("Failed to find localized string for key {0}", item.DescriptionKey);
                    description = "DESCRIPTION MISSING";
                }
                else
                {
                    description = tryGetDescription.Result;
                }

                items.Add(new AssetPackItemViewModel(item, name, description, this.systemProvider));
            }

            // Items are gathered in a local list and handed to the threading sync system as one
            // action, so CatalogItems changes in a single AddRange rather than once per pack from
            // the async continuation.
            this.systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(
                () => { CatalogItems.AddRange(items); }));
        }
        
    }

    public class AssetPackItemViewModel : BasePropertyChangeNotifier
    {
        private string packName;
        public string PackName
        {
            get { return packName; }
            set { packName = value; NotifyPropertyChange("PackName"); }
        }

        private string packDescription;
        public string PackDescription
        {
            get { return packDescription; }
            set { packDescription = value; NotifyPropertyChange("PackDescription"); }
        }

        private ObjectHandle<STexture> previewTexture;
        public ObjectHandle<STexture> PreviewTexture
        {
            get { return previewTexture; }
            set { previewTexture = value; NotifyPropertyChange("PreviewTexture"); }
        }

        private Rectangle previewSource;
        public Rectangle PreviewSource
        {
            get { return previewSource; }
            set { previewSource = value; NotifyPropertyChange("PreviewSource"); }
        }

        private AssetPackMetadata assetPack;
        private ISystemProvider systemProvider;

        public AssetPackItemViewModel(AssetPackMetadata assetPack, string localizedName, string localizedDescription, ISystemProvider systemProvider)
        {
            this.assetPack = assetPack;
            this.systemProvider = systemProvider;
            PackName = localizedName;
            PackDescription = localizedDescription;

            // InitializeValues is started without awaiting. Name and description are set at once,
            // while the preview arrives later or, if the image fetch fails, never.
            InitializeValues();
        }

        private async Task InitializeValues()
        {
            var cloud = this.systemProvider.GetSystem<ICloudServiceSystem>();
            var assetPackCache = cloud.AssetPackCache;
            var getResult = await assetPackCache.GetPreviewImageForAssetPack(assetPack, LoginBehavior.RequireLoggedIn, null, null);
            if (!getResult.WasSuccess) { return; }

            var tex = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<CaldaTra.Engine.AssetManagement.TextureFactory>().CreateTextureFromPNG(getResult.Result, new CaldaTra.Graphics.TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp));
            // The texture and the source rectangle are set together inside one threaded action.
            // For a 256 by 128 preview, the source becomes Rectangle(0, 0, 256, 128), the full
            // image.
            this.systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(
                () => { 
                    PreviewTexture = tex;
                    PreviewSource = new Rectangle(0, 0, tex.Ref.Width, tex.Ref.Height);
                })
            );
        }

        /// <summary>
        /// AssetPackItemControl binds this to the item button's ButtonClicked event. It starts the
        /// download lookup without awaiting it.
        /// </summary>
        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            this.HandleDownloadAsset();
        }

        private async Task HandleDownloadAsset()
        {
            var cloud = this.systemProvider.GetSystem<ICloudServiceSystem>();
            var assetPackCache = cloud.AssetPackCache;
            var getResult = await assetPackCache.GetPathForLocallyDownloadedAssetPack(assetPack, LoginBehavior.RequireLoggedIn, null, null);
        }
    }
}

/*
 * View model for one purchasable or importable sprite asset pack, wrapping an
 * AssetPackLocalCacheData and exposing change-notifying properties for the tile's bindings.
 * LoadAsyncData fetches the preview image and localized texts, sets the rarity colour, and then
 * marks the initial load finished; HandleClick ignores clicks until then. A click either raises
 * SelectedForUse (owned and local), starts a download (owned but not local), or opens the purchase
 * screen with intent code 2001, whose successful return marks the pack owned. Property changes
 * from background work are queued through the threading sync system. lockObject guards
 * isDownloading and the pack's ownership flags, and download callbacks drive the progress overlay.
 */
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using Microsoft.Xna.Framework;
using CaldaTra.AssetPacks;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Structures;
using CaldaTra.UI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Threading;
using System.IO;
using CaldaTra.Engine.Referencing;
using PocketGameDeveloper.Portable;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Graphics;

namespace PocketGameDeveloper.src.UI.Screens.AssetPacks
{
    public class ImportableSpriteAssetPackModel : BasePropertyChangeNotifier, ITransitionEventDataContext, IDownloadProgressHandler, IImportValidationFailedHandler
    {
        /// <summary>
        /// Raised only from HandleClick when the pack is both owned and local, carrying the full
        /// path to the pack's .anims-j manifest.
        /// </summary>
        public event EventHandler<SpriteToImportSelectedEventArgs> SelectedForUse;
        public string AssetPackTitle
        {
            get
            {
                return assetPackTitle;
            }
            set
            {
                assetPackTitle = value;
                NotifyPropertyChange();
            }
        }
        public uint DisplayIndex { get; private set; }
        public string AssetPackDescription
        {
            get
            {
                return assetPackDescription;
            }
            set
            {
                assetPackDescription = value;
                NotifyPropertyChange();
            }
        }
        public ObjectHandle<STexture> PreviewImage
        {
            get
            {
                return previewImage;
            }
            set
            {
                previewImage = value;
                NotifyPropertyChange();
            }
        }
        public Rectangle PreviewImageSource
        {
            get
            {
                return previewImageSource;
            }
            set
            {
                previewImageSource = value;
                NotifyPropertyChange();
            }
        }
        public ObjectHandle<STexture> LocalStateTexture
        {
            get
            {
                return localStateTexture;
            }
            set
            {
                localStateTexture = value;
                NotifyPropertyChange();
            }
        }
        public Rectangle LocalStateSource
        {
            get
            {
                return localStateSource;
            }
            set
            {
                localStateSource = value;
                NotifyPropertyChange();
            }
        }
        public string ItemCost
        {
            get
            {
                return itemCost;
            }
            set
            {
                itemCost = value;
                NotifyPropertyChange();
            }
        }
        public string ItemGemCost
        {
            get
            {
                return itemGemCost;
            }
            set
            {
                itemGemCost = value;
                NotifyPropertyChange();
            }
        }
        /// <summary>
        /// Also notifies InverseDownloadProgressPercentageOfOne, since that value is computed from
        /// the same field and would otherwise go stale in its binding; 0.25 gives an inverse of
        /// 0.75.
        /// </summary>
        public float DownloadProgressPercentageOfOne
        {
            get
            {
                return downloadProgressPercentageOfOne;
            }
            set
            {
                downloadProgressPercentageOfOne = value;
                NotifyPropertyChange();
                NotifyPropertyChange("InverseDownloadProgressPercentageOfOne");
            }
        }
        public float InverseDownloadProgressPercentageOfOne
        {
            get
            {
                return 1.0f - downloadProgressPercentageOfOne;
            }
        }
        public bool IsDownloadingVisible
        {
            get
            {
                return isDownloadingVisible;
            }
            set
            {
                isDownloadingVisible = value;
                NotifyPropertyChange();
            }
        }
        public Color RarityColor
        {
            get
            {
                return rarityColor;
            }
            set
            {
                rarityColor = value;
                NotifyPropertyChange();
            }
        }
        private string assetPackTitle;
        private string assetPackDescription;
        private ObjectHandle<STexture> previewImage;
        private Rectangle previewImageSource;
        private ObjectHandle<STexture> localStateTexture;
        private Rectangle localStateSource;
        private string itemCost;
        private string itemGemCost;
        /// <summary>
        /// Guarded by lockObject: set in HandleClick before a download begins and cleared on every
        /// return path of HandleDownloadAsset, so repeat clicks are ignored while a download is in
        /// progress.
        /// </summary>
        private bool isDownloading;
        private object lockObject;
        /// <summary>
        /// Semaphore with a count of 1, used as a mutex around initialAsyncLoadFinished, which
        /// LoadAsyncData writes and HandleClick reads.
        /// </summary>
        private SemaphoreSlim initialAsyncLoadLock;
        private bool initialAsyncLoadFinished;
        private AssetPackLocalCacheData assetPack;
        private ISystemProvider systemProvider;
        private ScreenManager screenManager;
        private bool progressDownloadStarted;
        private int downloadMax;
        private int downloadCurrent;
        private float downloadProgressPercentageOfOne;
        private bool isDownloadingVisible;
        private Color rarityColor;       
        private IThreadingSyncSystem threadingSystem;

        /// <summary>
        /// Prices are stored as decimal strings for display; LoadAsyncData later parses ItemCost
        /// back with int.Parse, which works because the string comes from an int.
        /// </summary>
        public ImportableSpriteAssetPackModel(AssetPackLocalCacheData assetPack, uint displayIndex, int coinPrice, int gemPrice, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            this.lockObject = new object();
            this.assetPack = assetPack;
            this.systemProvider = systemProvider;
            this.screenManager = screenManager;
            threadingSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
            AssetPackTitle = "Loading";
            ItemCost = coinPrice.ToString();
            ItemGemCost = gemPrice.ToString();
            LocalStateTexture = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<STexture>("Pocket_StoreStatus_Icons");
            // An empty source rectangle selects no part of the status sheet until a load or
            // ownership update assigns a real 16x16 cell.
            LocalStateSource = new Rectangle(0, 0, 0, 0);
            this.initialAsyncLoadLock = new SemaphoreSlim(1);
            this.DisplayIndex = displayIndex;
        }

        /// <summary>
        /// Awaits the preview image, then the title and description strings, then queues the UI
        /// updates and sets the rarity colour. The finished flag is set only if nothing above
        /// threw; otherwise the exception is logged and swallowed and the tile stays unclickable.
        /// </summary>
        public async Task LoadAsyncData()
        {
            ICloudServiceSystem cloudServices = systemProvider.GetSystem<ICloudServiceSystem>();
            IAssetPackageLocalCache assetPackCache = cloudServices.AssetPackCache;
            try
            {
                var previewImage = await assetPackCache.GetPreviewImageForAssetPack(assetPack.SourceMetadata, LoginBehavior.Standard);
                var toSetColor = ColorBasedOnState();

                // Placeholders that are kept when a localized lookup fails.
                string title = "MISSING_TITLE";
                string description = "MISSING_DESCRIPTION";

                // The lookup key is the pack id in lower case plus "_name", and the description
                // key uses "_description".
                var titleResult = await assetPackCache.GetLocalizedString($"{assetPack.AssetPackId.ToString().ToLower()}_name", RequestedMinimumCacheLevel.CacheToDisk, LoginBehavior.Standard);
                if (titleResult.WasSuccess)
                    title = titleResult.Result;

                var descriptionResult = await assetPackCache.GetLocalizedString($"{assetPack.AssetPackId.ToString().ToLowerInvariant()}_description", RequestedMinimumCacheLevel.CacheToDisk, LoginBehavior.Standard);
                if (descriptionResult.WasSuccess)
                    description = descriptionResult.Result;

                // Title and description are applied only together with a successful preview image;
                // when the image fails, the title stays "Loading".
                if (previewImage.WasSuccess)
                {
                    // Texture creation and the property changes are queued through the threading
                    // sync system rather than run on the await continuation.
                    systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
                    {
                        AssetPackTitle = title;
                        AssetPackDescription = description;

                        var imageRef = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTextureFromPNG(previewImage.Result, new TextureSamplerKey(TextureFilter.Linear, TextureAddressMode.Wrap));
                        PreviewImage = imageRef;
                        // The source rectangle covers the whole image.
                        PreviewImageSource = new Rectangle(0, 0, imageRef.Ref.Width, imageRef.Ref.Height);
                        LocalStateSource = StateImageSourceBasedOnState();
                    }));
                }
                else
                {
                    // Failure is only reported to crash analytics; the exception is created and
                    // recorded, not thrown, so loading continues to the rarity colour and the
                    // finished flag.
                    string toLog = $"Failed to get preview image for store asset {assetPack.AssetPackId} but failed with error {previewImage.ErrorMessage}";
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashSetString("AssetPackId", assetPack.AssetPackId.ToString());
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashSetString("ErrorMessage", previewImage.ErrorMessage);
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashLog(toLog);
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(new InvalidOperationException("Failed to download preview image for asset pack"));
                }

                // Price tiers: below 50 grey, 50–199 green, 200–499 blue, 500 or more purple;
                // coinPrice 150 gives green and a negative price gives grey.
                if (int.Parse(this.ItemCost)< 50)
                {
                    this.RarityColor = new Color(127, 140, 141); //grey
                }
                else if (int.Parse(this.ItemCost) >= 50 && int.Parse(this.ItemCost) < 200) 
                {
                    this.RarityColor = new Color(39, 174, 96); //green
                }
                else if (int.Parse(this.ItemCost) >= 200 && int.Parse(this.ItemCost) < 500)
                {
                    this.RarityColor = new Color(41, 128, 185); //blue
                }
                else if (int.Parse(this.ItemCost) >= 500)
                {
                    this.RarityColor = new Color(142, 68, 173); // purple
                }


                // Written under the semaphore so HandleClick's read sees a consistent value;
                // reached only when no exception was thrown above.
                await initialAsyncLoadLock.WaitAsync();
                this.initialAsyncLoadFinished = true;
                this.initialAsyncLoadLock.Release();
            }
            catch(Exception e)
            {
                string toLog = $"Encountered an error trying to set async data for importable asset {assetPack.AssetPackId}";
                systemProvider.GetSystem<IAnalyticsSystem>().CrashLog(toLog);
                systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(e);
            }
        }

        /// <summary>
        /// Compares ownership, local presence and version, and calls UpdateOwnership only when one
        /// of them differs; that call queues the change, so assetPack is modified later, outside
        /// this lock.
        /// </summary>
        public async Task TryUpdateLocalInstanceWithCloudData(AssetPackLocalCacheData newData)
        {
            lock (this.lockObject)
            {
                if (newData.IsOwned != this.assetPack.IsOwned ||
                    newData.IsLocal != this.assetPack.IsLocal ||
                    newData.SourceMetadata.Version != this.assetPack.SourceMetadata.Version)
                {
                    UpdateOwnership(newData.IsOwned, newData.IsLocal, newData.SourceMetadata.Version);
                }
            }
        }

        /// <summary>
        /// Queued through the threading system; when it runs, it updates the shared assetPack under
        /// lockObject and recomputes the status icon from the new flags.
        /// </summary>
        public void UpdateOwnership(bool isOwned, bool isLocal, uint version)
        {
            systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                lock (this.lockObject)
                {
                    this.assetPack.IsOwned = isOwned;
                    this.assetPack.IsLocal = isLocal;
                    this.assetPack.SourceMetadata.Version = version;
                    LocalStateSource = StateImageSourceBasedOnState();
                }
            }));            
        }

        /// <summary>
        /// Passes this as the progress handler, so DownloadStart, DownloadProgress and
        /// DownloadFinish receive the download callbacks. If either step fails, only isDownloading
        /// is cleared and assetPack keeps its old state. On success, assetPack is replaced with the
        /// fresh local data and isDownloading is cleared only after that synchronized action
        /// completes, so another click can't begin before the new state is in place.
        /// </summary>
        private async Task HandleDownloadAsset()
        {
            var result = await systemProvider.GetSystem<ICloudServiceSystem>().AssetPackCache.GetPathForLocallyDownloadedAssetPack(assetPack.SourceMetadata, LoginBehavior.OnlyIfExplicitlyNecessary, this);
            if(!result.WasSuccess)
            {
                lock (this.lockObject)
                {
                    this.isDownloading = false;
                }                
                return;
            }

            var toUpdateWith = await systemProvider
                .GetSystem<ICloudServiceSystem>()
                .AssetPackCache.GetLocalDataForAssetPack(this.assetPack.SourceMetadata, true, RequestedMinimumCacheLevel.CacheToDisk, RequestedMinimumCacheLevel.CacheToDisk, LoginBehavior.Standard);

            if (!toUpdateWith.WasSuccess)
            {
                lock (this.lockObject)
                {
                    this.isDownloading = false;
                }
                return;
            }

            await systemProvider.GetSystem<IThreadingSyncSystem>().AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.assetPack = toUpdateWith.Result;
                LocalStateSource = StateImageSourceBasedOnState();
            }));

            lock (this.lockObject)
            {
                this.isDownloading = false;
            }
        }

        /// <summary>
        /// Bound to the tile button's ButtonClicked. Returns early while downloading, before the
        /// initial load has finished, or when there is no pack, then branches on the ownership and
        /// local flags.
        /// </summary>
        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            lock (this.lockObject)
            {
                if (this.isDownloading)
                    return;
            }

            bool loadFinished = false;
            // Blocking Wait rather than WaitAsync; the semaphore is held only around a single flag
            // read or write.
            this.initialAsyncLoadLock.Wait();
            loadFinished = this.initialAsyncLoadFinished;
            this.initialAsyncLoadLock.Release();

            if (loadFinished == false)
                return;

            if (this.assetPack == null)
                return;

            if (this.assetPack.IsOwned)
            {
                if (this.assetPack.IsLocal)
                {
                    if (SelectedForUse != null)
                    {
                        this.systemProvider.GetSystem<IAnalyticsSystem>().LogCustom("AssetPackUsed", new Dictionary<string, object>
                        {
                            {"Id", assetPack.AssetPackId.ToString().ToLower() }
                        }) ;
                        // Manifest path is the pack's download folder plus the lower-case pack id
                        // with an ".anims-j" extension.
                        var fullPath = Path.Combine(assetPack.PathToLocalDownload, assetPack.AssetPackId.ToString().ToLower() + ".anims-j");
                        SelectedForUse(this, new SpriteToImportSelectedEventArgs(fullPath, this));
                    }
                }
                else
                {
                    lock(this.lockObject)
                    {
                        this.isDownloading = true;
                    }
                    // Not awaited, so HandleClick returns at once; the isDownloading flag set just
                    // above is what blocks repeat clicks until HandleDownloadAsset clears it.
                    HandleDownloadAsset();
                }
            }
            else
            {
                InlinePurchaseImportableSpriteAssetPackScreen screen = new InlinePurchaseImportableSpriteAssetPackScreen(systemProvider);
                InlinePurchaseImportableSpriteAssetPackModel model = new InlinePurchaseImportableSpriteAssetPackModel(this.assetPack, this.AssetPackTitle, this.AssetPackDescription, this.PreviewImage.Ref, this.PreviewImageSource, screenManager, systemProvider);
                screen.DataContext = model;
                // Intent code 2001 with this as the source value is what
                // TransitionReturnedWithIntentResult matches on when the purchase screen returns.
                screenManager.TransitionToNewScreenForControl(screen, null, null, new TransitionIntent(2001, this));
            }
        }

        /// <summary>
        /// Chooses a 16x16 cell of the status icon sheet: owned and local gives (0,16), owned but
        /// not local gives (16,0), and anything else gives (0,0).
        /// </summary>
        private Rectangle StateImageSourceBasedOnState()
        {
            if(assetPack.IsLocal && assetPack.IsOwned)
            {
                return new Rectangle(0, 16, 16, 16);
            }
            else if(assetPack.IsOwned && !assetPack.IsLocal)
            {
                return new Rectangle(16, 0, 16, 16);
            }
           
            return new Rectangle(0, 0, 16, 16);
        }

        /// <summary>
        /// Same state split as StateImageSourceBasedOnState, mapped to colours instead of icon
        /// cells.
        /// </summary>
        private Color ColorBasedOnState()
        {
            if (assetPack.IsLocal && assetPack.IsOwned)
            {
                return new Color(39, 174, 96);
            }
            else if (assetPack.IsOwned && !assetPack.IsLocal)
            {
                return new Color(243, 156, 18);
            }

            return new Color(255, 255, 255);
        }

        /// <summary>
        /// Resets the current count to 0, so progress starts at 0/size = 0 and the overlay begins
        /// empty but visible.
        /// </summary>
        public void DownloadStart(int size)
        {
            threadingSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                this.IsDownloadingVisible = true;
                downloadCurrent = 0;
                downloadMax = size;
                DownloadProgressPercentageOfOne = (float)downloadCurrent / (float)downloadMax;
            }));
        }

        /// <summary>
        /// Progress is curTotal/maxTotal as a float; 300 of 1200 gives 0.25, so the overlay fills
        /// the bottom quarter of the tile.
        /// </summary>
        public void DownloadProgress(int curTotal, int maxTotal)
        {
            threadingSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                this.IsDownloadingVisible = true;
                downloadCurrent = curTotal;
                downloadMax = maxTotal;
                DownloadProgressPercentageOfOne = (float)downloadCurrent / (float)downloadMax;
				systemProvider.GetSystem<ILogSystem>().LogCritical($"OMG IM DOWNLOADING {downloadCurrent} out of {downloadMax} PROGRESS IS {DownloadProgressPercentageOfOne} INVERSE IS {InverseDownloadProgressPercentageOfOne}");
            }));
        }

        /// <summary>
        /// Hides the overlay and sets progress to 1 whether or not the download succeeded; the
        /// tile's state icon is updated separately by HandleDownloadAsset.
        /// </summary>
        public void DownloadFinish(bool wasSuccess)
        {
            threadingSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                this.IsDownloadingVisible = false;
                downloadCurrent = 0;
                downloadMax = 0;
                DownloadProgressPercentageOfOne = 1.0f;
				systemProvider.GetSystem<ILogSystem>().LogCritical($"IM DONE DOWNLOADING FOO");
            }));
        }

        /// <summary>
        /// Acts only on the purchase intent this instance started (code 2001, same source,
        /// Success). It marks the pack owned but not local, so the next click starts a download,
        /// and it keeps the current version.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if(intent != null && intent.IntCode == 2001 && this.Equals(intent.SourceValue) && intent.IntentResult == TransitionIntentResult.Success)
            {
                this.UpdateOwnership(true, false, assetPack.SourceMetadata.Version);
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
        }

        /// <summary>
        /// Logs the validation failure, invalidates the cached download, and marks the pack not
        /// local under lockObject. Because the pack stays owned, the next click takes the download
        /// path again. The returned string is the message shown to the user.
        /// </summary>
        public string HandleImportFailed(string pathToManifest, CaldaTra.Engine.Animation.SpriteAnimationExporterImporter.ValidateSpriteAnimationsPackageResults validateResults)
        {
            lock (this.lockObject)
            {
                var analyticsSystem = systemProvider.GetSystem<IAnalyticsSystem>();
                analyticsSystem.CrashLog(validateResults.FailureMessage);
                if(validateResults.FailureException != null)
                {
                    analyticsSystem.CrashRecordException(validateResults.FailureException);
                }

                systemProvider.GetSystem<ICloudServiceSystem>().CloudCache.InvalidateCachedDownloadedAssetPack(assetPack.SourceMetadata);

                //It is possible to land here because the installation failed, so the cloud system says that it is installed, but the folder is missing or corrupt
                //Tell the menu that uses avilable sprite packs that this store asset pack is no longer downloaded
                this.assetPack.IsLocal = false;
                LocalStateSource = StateImageSourceBasedOnState();
            }

            return "Something seems to be wrong with that downloaded asset, maybe try downloading it again?  Sorry =/";            
        }
    }    
}

/*
 * Builds the list of starter asset packages a user can choose from when adding a new object to the
 * level, sorts them into five display groups, and returns the chosen package to the calling
 * screen. The constructor reads the game's template type and lets the current scene's type
 * override it. It then loads every cached asset package, keeps the starter packs whose groupings
 * match, and files each one by its filter key. Groups call setCurrentSelected, which copies the
 * chosen tile's details into this model's Title, Description and Icon. A separate async path
 * fetches the user's inventory to work out an object limit and queues UI updates through the
 * threading sync system.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens
{
    public class NewObjectSelectModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Starts out empty in the constructor; matching packs go into each group's own list
        /// instead.
        /// </summary>
        public List<ObjectHandle<AssetPackageItem>> AvailableEntityTemplates { get; private set; }

        private NotifyingList<ObjectCreationGroupVM> objectGroups;
        public NotifyingList<ObjectCreationGroupVM> ObjectGroups
        {
            get
            {
                return objectGroups;
            }
            set
            {
                this.objectGroups = value;
                this.NotifyPropertyChange("ObjectGroups");
            }
        }

        private string maxItemCount;
        /// <summary>
        /// Shows the current entity count, or "Loading.." while the inventory request runs.
        /// </summary>
        public string ItemCountText
        {
            get
            {
                return maxItemCount;
            }
            set
            {
                this.maxItemCount = value;
                this.NotifyPropertyChange("ItemCountText");
            }
        }

        private string itemCount;
        public string ItemCount
        {
            get
            {
                return itemCount;
            }
            set
            {
                this.itemCount = value;
                this.NotifyPropertyChange("ItemCount");
            }
        }

        /// <summary>
        /// The object limit, worked out as 10 plus the remaining uses of the "max_entities"
        /// inventory item. For example, 5 remaining uses give 15, and a missing item gives 10.
        /// </summary>
        private int CachedMaxObjects;


        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                this.title = value;
                this.NotifyPropertyChange("Title");
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                this.description = value;
                this.NotifyPropertyChange("Description");
            }
        }


        private ObjectHandle<SpriteImage> icon;
        public ObjectHandle<SpriteImage> Icon
        {
            get
            {
                return icon;
            }
            set
            {
                this.icon = value;
                this.NotifyPropertyChange("Icon");
            }
        }

        private bool loadingState;
        /// <summary>
        /// True while the inventory fetch is in progress; the success and failure updates set it
        /// back to false.
        /// </summary>
        public bool AsyncThingsHappening
        {
            get
            {
                return loadingState;
            }
            set
            {
                this.loadingState = value;
                this.NotifyPropertyChange("AsyncThingsHappening");
            }
        }

        /// <summary>
        /// Written both directly by the failure path and inside queued actions. Every queued update
        /// returns early once this is Leaving.
        /// </summary>
        private NewObjectSelectAsyncStates asyncState;

        /// <summary>
        /// Used to queue state and property updates as actions instead of setting them directly
        /// from the awaited code.
        /// </summary>
        private IThreadingSyncSystem threadSyncSystem;

        public enum NewObjectSelectAsyncStates
        {
            Initial,
            Loading,
            Leaving,
            LoadFailed,
            LoadEnough,
            LoadNotEnough
        }

        public LevelEditorVM levelModel { get; set; }
        public AssetPackVM currentSelectedObject { get; set; }

        private ISystemProvider systemProvider;
        private ISystemProvider loadedGame;
        private ScreenManager ScreenManager;
        private ICloudServiceSystem cloudService;

        public NewObjectSelectModel(LevelEditorVM levelModel, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.threadSyncSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
            this.levelModel = levelModel;
            this.loadedGame = levelModel.LoadedGameEngine;

            // Shows the current entity count before any inventory data exists.
            this.UpdateObjectCountText(levelModel.AvailableEntities.Count.ToString() ?? "", "");
            this.AvailableEntityTemplates = new List<ObjectHandle<AssetPackageItem>>();
            IAssetCacheSystem cacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
            // IDs of every cached asset package; each one is loaded and classified in the loop
            // below.
            HashSet<ulong> availableAssetPackages = cacheSystem.AllAssetIdsOfType<AssetPackageItem>();
            this.ObjectGroups = new NotifyingList<ObjectCreationGroupVM>();

            // Display order comes from the Add calls below, not from the order of creation:
            // players, monsters, environment, collectables, then other.
            ObjectCreationGroupVM heroObjectGroup = new ObjectCreationGroupVM("Players and Characters", this);
            ObjectCreationGroupVM environmentGroup = new ObjectCreationGroupVM("Environment and Level Design", this);
            ObjectCreationGroupVM collectablesGroup = new ObjectCreationGroupVM("Collectables and Powerups", this);
            ObjectCreationGroupVM monstersGroup = new ObjectCreationGroupVM("Monsters and weapons", this);
            ObjectCreationGroupVM otherGroup = new ObjectCreationGroupVM("Other Objects", this);

            this.ObjectGroups.Add(heroObjectGroup);

            this.ObjectGroups.Add(monstersGroup);
            this.ObjectGroups.Add(environmentGroup);
            this.ObjectGroups.Add(collectablesGroup);

            this.ObjectGroups.Add(otherGroup);
            string gameType = string.Empty; 
            // A non-empty scene type replaces this value below. An empty gameType lets every
            // starter pack that has at least one grouping pass the filter.
            this.loadedGame.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("GameTemplateType", out gameType);

        
            string sceneType = "";
            // The tool is created only to read the current scene's type and is disposed straight
            // after.
            var sceneToggler = this.loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(this.levelModel.CurrentScene.Ref.SerializedAssetId);
            if (sceneToggler.SceneHasType())
                sceneType = sceneToggler.GetSceneType();
            sceneToggler.DisposeTool();

            if (sceneType != "") gameType = sceneType;
            bool hasSetSelected = false;

            // Each package is loaded and classified on its own. An exception is logged, and the
            // loop moves on to the next ID.
            foreach (ulong packageID in availableAssetPackages)
            {
                try
                {
                    ObjectHandle<AssetPackageItem> currentItem = cacheSystem.LoadObject<AssetPackageItem>(packageID);
                    if(currentItem.Ref.AssetPackageType == AssetPackageItem.PackageType.StarterAssetPack)
                    {
                        bool validForGame = false;
                        // A pack matches when the game type contains any of its grouping strings
                        // as a substring, so a gameType of "AB" matches a grouping of "B". A pack
                        // with no groupings never enters this loop and is always rejected.
                        foreach(string s in currentItem.Ref.AssetPackageTypeGroupings)
                        {
                            if(string.IsNullOrEmpty(gameType) || gameType.Contains(s))
                            {
                                validForGame = true;
                                break;
                            }
                        }

                        if (validForGame)
                        {
                            // A missing filter key or the key "other" sends the pack to the Other
                            // group. A key that matches none of the four names below adds the pack
                            // to no group.
                            if (!currentItem.Ref.Identifiers.ContainsKey("AssetPackFilterKey") || ((string)currentItem.Ref.Identifiers["AssetPackFilterKey"] == "other"))
                            {
                                // The AssetPackVM constructor casts identifier values, so a
                                // malformed pack throws here and is caught below.
                                AssetPackVM newVM = new AssetPackVM(currentItem, otherGroup, systemProvider);
                                otherGroup.AvailableEntityTemplates.Add(newVM);
    
                            }
                            else
                            {
                                   
                                if ((string)currentItem.Ref.Identifiers["AssetPackFilterKey"] == "players")
                                {
                                    AssetPackVM newVM = new AssetPackVM(currentItem, heroObjectGroup, systemProvider);
                                    heroObjectGroup.AvailableEntityTemplates.Add(newVM);
                                }
                                else if ((string)currentItem.Ref.Identifiers["AssetPackFilterKey"] == "monsters")
                                {
                                    monstersGroup.AvailableEntityTemplates.Add(new AssetPackVM(currentItem, monstersGroup, systemProvider));
                                }
                                else if ((string)currentItem.Ref.Identifiers["AssetPackFilterKey"] == "blocks")
                                {
                                    environmentGroup.AvailableEntityTemplates.Add(new AssetPackVM(currentItem,environmentGroup, systemProvider));
                                }
                                else if ((string)currentItem.Ref.Identifiers["AssetPackFilterKey"] == "collectables")
                                {
                                    collectablesGroup.AvailableEntityTemplates.Add(new AssetPackVM(currentItem, collectablesGroup, systemProvider));
                                }
                            }
                        }
                        else
                        {
                            // Releases the handle of a starter pack that does not fit this game
                            // type.
                            currentItem.DisposeHandle();
                        }
                    }
                    else
                    {
                        // Packages that are not starter packs are disposed here. Starter packs
                        // that fail the game filter are released above.
                        currentItem.DisposeHandle();
                    }
                }
                catch (Exception error)
                {
                    // The log message carries the package ID so the failing pack can be
                    // identified.
                    string curError = $"Failed to load assetpack for asset id {packageID}";
                    IAnalyticsSystem analyticsSystem = systemProvider.GetSystem<IAnalyticsSystem>();
                    analyticsSystem.CrashLog(curError);
                    analyticsSystem.CrashRecordException(error);
                }
            }
                
            // Default selection order is players, then environment, then other; the monsters and
            // collectables groups are not checked. If all three are empty, nothing is selected and
            // Title, Description and Icon stay unset.
            if (!hasSetSelected && heroObjectGroup != null)
            {
                if (heroObjectGroup.AvailableEntityTemplates.Count > 0)
                    this.setCurrentSelected(heroObjectGroup.AvailableEntityTemplates[0]);
                else if (environmentGroup.AvailableEntityTemplates.Count > 0)
                    this.setCurrentSelected(environmentGroup.AvailableEntityTemplates[0]);
                else if (otherGroup.AvailableEntityTemplates.Count > 0)
                    this.setCurrentSelected(otherGroup.AvailableEntityTemplates[0]);

                // Placeholders are added after the default pick, so each one sits last in its
                // group and can never be the default selection.
                heroObjectGroup.AvailableEntityTemplates.Add(new AssetPackVM(true));
                environmentGroup.AvailableEntityTemplates.Add(new AssetPackVM(true));
                monstersGroup.AvailableEntityTemplates.Add(new AssetPackVM(true));
                collectablesGroup.AvailableEntityTemplates.Add(new AssetPackVM(true));
                otherGroup.AvailableEntityTemplates.Add(new AssetPackVM(true));

                hasSetSelected = true;
            }
        }

        /// <summary>
        /// Clears the flag on the previous selection before setting it on the new one, so only one
        /// tile shows as selected. currentVM must not be null, because it is dereferenced straight
        /// away.
        /// </summary>
        public void setCurrentSelected(AssetPackVM currentVM)
        {
            if (this.currentSelectedObject != null)
                this.currentSelectedObject.IsSelected = false;
            this.currentSelectedObject = currentVM;
            this.currentSelectedObject.IsSelected = true;

            this.Title = this.currentSelectedObject.Title;
            this.Description = this.currentSelectedObject.Description;
            this.Icon = this.currentSelectedObject.Icon;
        }

        /// <summary>
        /// Changes the sender's style variant on press; the click handler below sets a different
        /// one. The sender must be a Button, or the cast throws.
        /// </summary>
        public void UseObjectButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button touchButton = (Button)sender;
            touchButton.UIStyleVariant = 5;
        }

        public void IncreaseMaxButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            increaseMax();
        }

        public void UseObjectButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button touchButton = (Button)sender;
            touchButton.UIStyleVariant = 6;
            // The call is not awaited. It still completes before returning, because the method
            // body contains no await.
            this.tryToCreateObject();
        }

#pragma warning disable CS1998
        /// <summary>
        /// Requires currentSelectedObject to be a real pack, because placeholder entries have no
        /// package.
        /// </summary>
        private async Task tryToCreateObject()
        {
            AssetPackageItem asset = this.currentSelectedObject.package.Ref;

            PocketDevStats.IncrementStat("stat_2395hrliekdujsafhsdaf", this.systemProvider);

            // The intent is marked resolved and carries the package as its result. The screen
            // manager then goes back to the previous screen with it, so TransitionedToWithIntent
            // must already have supplied ScreenManager.
            TransitionIntent newIntent = new TransitionIntent(52, asset);
            newIntent.IntentResult = TransitionIntentResult.IntentResolved;
            newIntent.ResultValue = asset;
            ScreenManager.TransitionBackReturningIntent(null, null, newIntent, true);
        }
#pragma warning restore CS1998

        /// <summary>
        /// Opens a purchase confirmation screen for a bundle of extra objects, using the screen
        /// manager passed in through TransitionedToWithIntent.
        /// </summary>
        public void increaseMax()
        {
            ConfirmPurchaseAction nextScreen = new ConfirmPurchaseAction(this.systemProvider);
            ConfirmPurchaseActionVM nextModel = new ConfirmPurchaseActionVM("You have used your free objects! Do you want to spend 10 coins to get 5 more objects?", "default_checkmark", systemProvider);
            nextScreen.DataContext = nextModel;
            ConfirmPurchaseActionTransitionObject confirmTransition = new ConfirmPurchaseActionTransitionObject("max_objects_store", "max_entities_5_bundle", "MC");
            TransitionIntent newIntent = new TransitionIntent(20,confirmTransition);
            ScreenManager.TransitionToNewScreenForControl(nextScreen, null, null, newIntent);
        }

        /// <summary>
        /// The state is checked once before and once after the awaited call. A failure or leave
        /// recorded in the meantime stops the method without queuing a success update.
        /// </summary>
        private async Task StartInitialAsyncGet()
        {
            // This only queues the Loading update, so asyncState may still be Initial when the
            // check below runs.
            this.ThreadsafeUpdateVMState_Loading();

            ICloudServiceSystem cloudService = this.systemProvider.GetSystem<ICloudServiceSystem>();
            IInAppPurchasing iap = cloudService.InAppPurchasing;

            if (this.asyncState == NewObjectSelectAsyncStates.LoadFailed || this.asyncState == NewObjectSelectAsyncStates.Leaving)
            { return; }

            // Any null or unsuccessful result takes the failure path. Only a successful result
            // with a non-null item list moves on to the limit calculation.
            CloudOperationResult<IAPUserInventory> tResult = await iap.GetUserInventory(RequestedMinimumCacheLevel.NeverFetched, LoginBehavior.RequestAnySavedOrAnonymousLogin, null);
            if (tResult == null || !tResult.WasSuccess)
            {
                this.ThreadsafeUpdateVMState_LoadFailed();
                return;
            }

            if (this.asyncState == NewObjectSelectAsyncStates.LoadFailed || this.asyncState == NewObjectSelectAsyncStates.Leaving)
            { return; }

            IAPUserInventory userInventory = tResult.Result;
            if (userInventory == null || userInventory.Items == null)
            {
                this.ThreadsafeUpdateVMState_LoadFailed();
                return;
            }

            IAPUserInventoryItem maxInfo = userInventory.Items.FirstOrDefault(a => a.ItemId.Equals("max_entities"));
            if (maxInfo == null)
            {
                this.CachedMaxObjects = 10;
                this.ThreadsafeUpdateVMState_LoadSuccess();
                return;
            }

            // RemainingUses is read through .Value, so it must have a value whenever the item
            // exists.
            this.CachedMaxObjects = maxInfo.RemainingUses.Value + 10;
            this.ThreadsafeUpdateVMState_LoadSuccess();
        }

        private void ThreadsafeUpdateVMState_Loading()
        {
            this.threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                if (this.asyncState == NewObjectSelectAsyncStates.Leaving)
                { return; }

                this.asyncState = NewObjectSelectAsyncStates.Loading;
                this.ItemCountText = "Loading..";
                this.AsyncThingsHappening = true;
            }));
        }

        private void ThreadsafeUpdateVMState_LoadFailed()
        {
            // Set right away rather than inside the queued action, so the checks in
            // StartInitialAsyncGet see the failure immediately.
            this.asyncState = NewObjectSelectAsyncStates.LoadFailed;
            this.threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                if (this.asyncState == NewObjectSelectAsyncStates.Leaving)
                { return; }

                // Passes "?" as the limit because no limit is known after a failed load.
                this.UpdateObjectCountText(this.levelModel.AvailableEntities.Count.ToString() ?? "", "?");
                this.AsyncThingsHappening = false;
            }));
        }

        private void ThreadsafeUpdateVMState_LoadSuccess()
        {
            this.threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
            {
                if (this.asyncState == NewObjectSelectAsyncStates.Leaving)
                { return; }

                // Compares the count with the cached limit. With 12 entities and a limit of 10 the
                // state becomes LoadEnough; with 10 and 10 it becomes LoadNotEnough.
                if (this.levelModel.AvailableEntities.Count > this.CachedMaxObjects)
                    this.asyncState = NewObjectSelectAsyncStates.LoadEnough;
                else
                    this.asyncState = NewObjectSelectAsyncStates.LoadNotEnough;

                this.AsyncThingsHappening = false;
                this.UpdateObjectCountText(this.levelModel.AvailableEntities.Count.ToString() ?? "", this.CachedMaxObjects.ToString());
            }));
        }

        private void UpdateObjectCountText(string cur, string max)
        {
            this.ItemCountText = cur;
        }

        /// <summary>
        /// Screens this one opens need no handling when they return.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

        }

        /// <summary>
        /// Stores the screen manager that tryToCreateObject and increaseMax use; it must run before
        /// either of them.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
        }
    }
}

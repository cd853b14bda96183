/*
 * Holds the store catalog as a notifying list of item previews for data binding. Replacing the
 * list through StoreItems raises a "StoreItems" property change. The constructor creates an empty
 * list, fetches the threading system and starts PopulateAsyncProperties. The inventory-changed
 * handler receives the expanded store from its event args and clears the current items.
 */
using PocketGameDeveloper.src.Cloud;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Modules.Store;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Collections.Generic;
using System.Threading.Tasks;
using CaldaTra.Platform;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    public class StoreCatalogModel : BasePropertyChangeNotifier
    {
        private NotifyingList<StoreItemPreviewModel> storeItems;
        private ISystemProvider systemProvider;

        private IThreadingSyncSystem threadingSystem;

        public NotifyingList<StoreItemPreviewModel> StoreItems
        {
            get { return this.storeItems; }
            // Raises the change after the field is set, so listeners read the new list.
            set { storeItems = value; this.NotifyPropertyChange("StoreItems"); }
        }

        public StoreCatalogModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            threadingSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
            this.StoreItems = new NotifyingList<StoreItemPreviewModel>();

            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            string defaultStoreSpriteUri = string.Empty;

            // The returned Task is not awaited, so the constructor finishes without waiting for
            // it.
            PopulateAsyncProperties();
        }

        private async Task PopulateAsyncProperties()
        {
        }

        private void THREADSAFE_AddStoreItemModels(List<StoreItemPreviewModel> storePreviewItems)
        {
            // Adds every preview in a single AddRange call on the existing list instance.
            StoreItems.AddRange(storePreviewItems);
        }

        private void PocketCloud_StoreInventoryChanged(object sender, StoreUpdateEventArgs e)
        {
            IAPExpandedStore store = e.Store;

            // Clears through the field, so the list instance stays the same and no "StoreItems"
            // property change is raised.
            storeItems.Clear();

            foreach (IAPStoreExpandedItem item in store.Items) /*The items we have*/
            {
            }
        }
    }
}

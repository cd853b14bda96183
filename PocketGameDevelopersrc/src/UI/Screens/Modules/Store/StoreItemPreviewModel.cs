/*
 * View model for one in-app purchase store item preview, holding the item's display name,
 * description, icon path and ownership flag, plus the store and store item it belongs to.
 * ImageIcon, ImageIconSource and UserOwnsThis raise change notifications for binding. The name,
 * description and path are plain auto-properties that notify nothing when changed. The constructor
 * caches the threading sync system and then starts PopulateAsycProperties without awaiting it.
 */
using System.Threading.Tasks;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Structures;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;
using CaldaTra.Engine.ContentTypes;
using CaldaTra;
using CaldaTra.Engine.Properties.Animation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Threading;
using Microsoft.Xna.Framework;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace PocketGameDeveloper.src.UI.Screens.Modules.Store
{
    public class StoreItemPreviewModel : BasePropertyChangeNotifier
    {
        public string ItemDisplayName { get; set; }
        public string ItemDescription { get; set; }
        public string PathToImageIcon { get; set; }
        
        private ObjectHandle<STexture> imageIcon;
        public ObjectHandle<STexture> ImageIcon 
        { 
            get { return imageIcon; } 
            set { imageIcon = value; NotifyPropertyChange("ImageIcon"); }
        }

        private Rectangle imageIconSource;
        public Rectangle ImageIconSource
        {
            get { return imageIconSource; }
            set { imageIconSource = value; NotifyPropertyChange("ImageIconSource"); }
        }

        private bool userOwnsThis;
        public bool UserOwnsThis
        {
            get { return userOwnsThis; }
            set { userOwnsThis = value; NotifyPropertyChange("UserOwnsThis"); }
        }

        /// <summary>
        /// The store and store item are assigned only in the constructor, and the private setters
        /// keep them fixed from outside the class.
        /// </summary>
        public IAPExpandedStore OwningStore { get; private set; }
        public IAPStoreExpandedItem ThisStoreItem { get; private set; }
        
        private ISystemProvider systemProvider;
        /// <summary>
        /// Looked up once in the constructor and kept for the object's lifetime.
        /// </summary>
        private IThreadingSyncSystem threadingSystem;

        public StoreItemPreviewModel(IAPExpandedStore owningExpandedStore, IAPStoreExpandedItem thisStoreItem, string itemDisplayName, string itemDescription, string pathToImageIcon, bool userOwnsThis, ISystemProvider systemProvider)
        {
            OwningStore = owningExpandedStore;
            ThisStoreItem = thisStoreItem;
            ItemDisplayName = itemDisplayName;
            ItemDescription = itemDescription;
            PathToImageIcon = pathToImageIcon;
            // Assigned through the property rather than the field, so a UserOwnsThis change
            // notification is raised during construction too.
            UserOwnsThis = userOwnsThis;
            this.systemProvider = systemProvider;
            threadingSystem = systemProvider.GetSystem<IThreadingSyncSystem>();

            PopulateAsycProperties();
        }

        private async Task PopulateAsycProperties()
        {
            string.IsNullOrEmpty(PathToImageIcon);
        }
    }
    
}

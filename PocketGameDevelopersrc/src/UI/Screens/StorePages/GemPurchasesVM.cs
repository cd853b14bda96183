/*
 * Holds the state that the gem store screen binds to. PurchaseOptions is the list of
 * GemPurchaseOptionButtonVM entries that the screen's stack panel renders. PlayerGems is the count
 * shown in the screen's gem total and copied by each option when its purchase is clicked. Every
 * setter stores the value and then raises a change notification under the property's own name,
 * which is the string the screen's bindings use. The screen manager is taken from a transition
 * that reaches this object and is kept after that.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

using CaldaTra.Structures;
using CaldaTra.UI;

using System.Threading.Tasks;
using CaldaTra.Threading;

namespace PocketGameDeveloper.src.UI.Screens.StorePages
{
    public class GemPurchasesVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private bool deviceHasLinked;
        public bool DeviceHasLinked
        {
            get => deviceHasLinked;
            set
            {
                deviceHasLinked = value;
                NotifyPropertyChange("DeviceHasLinked");
            }
        }

        private NotifyingList<GemPurchaseOptionButtonVM> purchaseOptions;
        /// <summary>
        /// This contains the gem purchase options. The screen that houses this information uses a stack
        /// panel to display these.
        /// </summary>
        public NotifyingList<GemPurchaseOptionButtonVM> PurchaseOptions
        {
            get => purchaseOptions;
            set
            {
                purchaseOptions = value;
                // Replacing the whole list raises PurchaseOptions, so a stack panel bound to it
                // picks up the new instance.
                NotifyPropertyChange("PurchaseOptions");
            }
        }

        private int playerGems;

        public int PlayerGems
        {
            get
            {
                return playerGems;
            }
            set
            {
                // Each option's HandlePurchaseClick reads this getter at click time, so the value
                // set here is the one the purchase status screen starts with.
                playerGems = value;
                NotifyPropertyChange("PlayerGems");
            }
        }


        IAPStoreItem retrievedStoreItem;
        IAPStore retrievedStore;

        public GemPurchasesVM(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            // The list starts empty rather than null, so a bound stack panel has a source before
            // any options are added.
            PurchaseOptions = new NotifyingList<GemPurchaseOptionButtonVM>();
        }

        private async Task RetrieveCloudUser(bool loginIfFail = false)
        {
        }


        public async Task PopulateAsync()
        {
        }

        public async Task UpdateGems()
        {
            
        }


        #region TransitionManager

        CaldaTra.Threading.IThreadingSyncSystem threadingSystem;


        #region Security Check
        ISystemProvider systemProvider;
        IInAppPurchasing iap;
        IAnalyticsSystem analytics;
        ICloudAuthentication authSystem;
        #endregion

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }

        ScreenManager ScreenManager;

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Once a manager is stored, later transitions leave it in place. Only a null field is
            // filled.
            if (this.ScreenManager == null)
            {
                this.ScreenManager = screenManager;
            }
        }
        #endregion
    }
}

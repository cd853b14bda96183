/*
 * Reports an IAP purchase. The success constructors fill PurchasedItems and set WasSuccess, while
 * the failure constructor records a FailureType and a message.
 */
using System.Collections.Generic;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Localization;

namespace CaldaTra.Extended.Cloud.Common
{
    //Result
    public class IAPPurchaseItemResult
    {
        public List<InAppPurchasing.IAPUserInventoryItem> PurchasedItems { get; set; }
        public bool WasSuccess { get; set; }
        public FailureType FailureType { get; set; }
        public string ErrorMessage { get; set; }

        public IAPPurchaseItemResult()
        {
            PurchasedItems = new List<InAppPurchasing.IAPUserInventoryItem>();
            WasSuccess = true;
        }
        public IAPPurchaseItemResult(InAppPurchasing.IAPUserInventoryItem purchasedItem)
        {
            PurchasedItems = new List<InAppPurchasing.IAPUserInventoryItem>() { purchasedItem };
            WasSuccess = true;
        }
        /// <summary>
        /// Copies the given list, so later changes to the caller's list don't affect this result.
        /// </summary>
        public IAPPurchaseItemResult(List<InAppPurchasing.IAPUserInventoryItem> purchasedItems)
        {
            PurchasedItems = new List<InAppPurchasing.IAPUserInventoryItem>(purchasedItems);
            WasSuccess = true;
        }
        /// <summary>
        /// Leaves PurchasedItems null, so readers check WasSuccess before touching the list.
        /// </summary>
        public IAPPurchaseItemResult(FailureType failureType, string errorMessage)
        {
            WasSuccess = false;
            FailureType = failureType;
            ErrorMessage = errorMessage;
        }
    }
}

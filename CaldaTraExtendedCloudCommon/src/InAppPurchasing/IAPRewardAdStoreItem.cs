/*
 * Holds what a rewarded ad grants through IAP: items, virtual currencies and statistic increments.
 * It also holds the details of a rewarded ad placement, with its reward and the time those details
 * were created.
 */
using System;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    public class IAPRewardedAdRewards
    {
        public List<IAPRewardedAdGrantedItem> GrantedItems { get; set; }
        public Dictionary<string,IAPCurrencyValue> GrantedVirtualCurrencies { get; set; }
        public Dictionary<string, int> IncrementedStatistics { get; set; }

        /// <summary>
        /// Copies each collection into a new one, so later changes to the caller's collections do
        /// not show here, though the contained values are shared. A null argument makes the copy
        /// constructors throw ArgumentNullException.
        /// </summary>
        public IAPRewardedAdRewards(List<IAPRewardedAdGrantedItem> grantedItems, Dictionary<string, IAPCurrencyValue> grantedVirtualCurrencies, Dictionary<string, int> incrementedStatistics)
        {
            GrantedItems = new List<IAPRewardedAdGrantedItem>(grantedItems);
            GrantedVirtualCurrencies = new Dictionary<string, IAPCurrencyValue>(grantedVirtualCurrencies);
            IncrementedStatistics = new Dictionary<string, int>(incrementedStatistics);
        }
    }

    public class IAPRewardedAdPlacementDetails
    {
        public string PlacementId { get; set; }
        public string PlacementName { get; set; }

        /// <summary>
        /// Both placement limits are nullable and stored exactly as passed, including null.
        /// </summary>
        public int? PlacementViewsRemainingSinceRequest { get; set; }
        public double? PlacementViewsResetMinutesSinceRequest { get; set; }

        public string RewardAssetUrl { get; set; }
        public string RewardDescription { get; set; }
        public string RewardId { get; set; }
        public string RewardName { get; set; }

        public DateTime OriginalRequestTime { get; set; }

        /// <summary>
        /// The parameters put rewardDescription before rewardId and rewardName; each one is
        /// assigned by name, so the order of the assignments has no effect.
        /// </summary>
        public IAPRewardedAdPlacementDetails(string placementId, string placementName, int? placementViewsRemaining, double? placementViewsResetMinutes, string rewardAssetUrl, string rewardDescription, string rewardId, string rewardName)
        {
            PlacementId = placementId;
            PlacementName = placementName;
            PlacementViewsRemainingSinceRequest = placementViewsRemaining;
            PlacementViewsResetMinutesSinceRequest = placementViewsResetMinutes;
            RewardAssetUrl = rewardAssetUrl;
            RewardId = rewardId;
            RewardName = rewardName;
            RewardDescription = rewardDescription;

            // Stamped with the UTC time of construction rather than taken as an argument, so it
            // marks when these details were built.
            OriginalRequestTime = DateTime.UtcNow;
        }
    }
}

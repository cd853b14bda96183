namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// What a finished rewarded ad granted, and how many views of its placement are left, as the
    /// server reported right after granting.
    /// </summary>
    public class IAPRewardedAdCompleteResult
    {
        public string PlacementId { get; set; }
        public string PlacementName { get; set; }
        public string RewardId { get; set; }
        /// <summary>
        /// Null when the placement has no view limit or no reset period.
        /// </summary>
        public int? PlacementViewsRemaining { get; set; }
        public double? PlacementViewsResetMinutes { get; set; }
        public IAPRewardedAdRewards Rewards { get; set; }

        public IAPRewardedAdCompleteResult(string placementId, string placementName, string rewardId, int? placementViewsRemaining, double? placementViewsResetMinutes, IAPRewardedAdRewards rewards)
        {
            PlacementId = placementId;
            PlacementName = placementName;
            RewardId = rewardId;
            PlacementViewsRemaining = placementViewsRemaining;
            PlacementViewsResetMinutes = placementViewsResetMinutes;
            Rewards = rewards;
        }
    }
}

/*
 * Carries a native ad reward as a type string and an integer amount, both set by the constructor
 * and still settable afterwards.
 */
namespace CaldaTra.Extended.Cloud.Common.Ads
{
    public class RewardedAdNativeReward
    {
        public string RewardType { get; set; }
        public int RewardAmount { get; set; }

        public RewardedAdNativeReward(string rewardType, int rewardAmount)
        {
            RewardType = rewardType;
            RewardAmount = rewardAmount;
        }
    }
}

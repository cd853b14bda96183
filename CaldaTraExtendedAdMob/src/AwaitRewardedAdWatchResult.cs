/*
 * Carries the outcome of waiting for a rewarded ad watch: success when a reward was granted, or
 * failure with a message, empty by default.
 */
namespace CaldaTra.Extended.AdMob
{
    public class AwaitRewardedAdWatchResult
    {
        public bool WasSuccess { get; set; }

        public string ErrorMessage { get; set; }

        public AwaitRewardedAdWatchResult(bool wasSuccess, string errorMessage = "")
        {
            WasSuccess = wasSuccess;

            ErrorMessage = errorMessage;
        }
    }
}

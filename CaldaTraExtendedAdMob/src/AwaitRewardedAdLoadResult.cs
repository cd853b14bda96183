/*
 * Carries the outcome of waiting for a rewarded ad load: a success flag and, on failure, an error
 * message that defaults to empty.
 */
namespace CaldaTra.Extended.AdMob
{
    public class AwaitRewardedAdLoadResult
    {
        public bool WasSuccess { get; set; }

        public string ErrorMessage { get; set; }

        public AwaitRewardedAdLoadResult(bool wasSuccess, string errorMessage = "")
        {
            WasSuccess = wasSuccess;

            ErrorMessage = errorMessage;
        }
    }
}

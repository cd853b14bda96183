/*
 * Lets a caller await one rewarded ad load result while callback code completes it through
 * Complete; the result can be set only once.
 */
using System.Threading.Tasks;

namespace CaldaTra.Extended.AdMob
{
    public class RewardedAdLoadAwaiter
    {
        TaskCompletionSource<AwaitRewardedAdLoadResult> loadComplete;

        public Task<AwaitRewardedAdLoadResult> Awaiter { get { return loadComplete.Task; } }

        public RewardedAdLoadAwaiter()
        {
            // Continuations run asynchronously, so awaiting code does not run inline inside
            // Complete while the caller still holds its locks.
            loadComplete = new TaskCompletionSource<AwaitRewardedAdLoadResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public void Complete(AwaitRewardedAdLoadResult result)
        {
            loadComplete.SetResult(result);
        }
    }
}

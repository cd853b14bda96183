/*
 * Lets a caller await one rewarded ad watch result while callback code supplies it through
 * Complete; SetResult throws if called a second time.
 */
using System.Threading.Tasks;

namespace CaldaTra.Extended.AdMob
{
    public class RewardedAdWatchAwaiter
    {
        TaskCompletionSource<AwaitRewardedAdWatchResult> watchComplete;

        public Task<AwaitRewardedAdWatchResult> Awaiter { get { return watchComplete.Task; } }

        public RewardedAdWatchAwaiter()
        {
            // Continuations run asynchronously, so code awaiting Awaiter does not run inline while
            // the completing handler still holds its locks.
            watchComplete = new TaskCompletionSource<AwaitRewardedAdWatchResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public void Complete(AwaitRewardedAdWatchResult result)
        {
            watchComplete.SetResult(result);
        }
    }
}

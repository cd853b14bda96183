/*
 * Handles IThreadedAction items: RegisterThreadedAction takes one action, DequeueActions returns a
 * Queue of them, and AwaitSynchronizedAction gives back a Task for one action.
 */
using CaldaTra.Engine.Systems;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace CaldaTra.Threading
{
    public interface IThreadedAction
    {
        void DoAction();
    }

    public interface IThreadingSyncSystem : ISystem
    {
        Queue<IThreadedAction> DequeueActions();
        void RegisterThreadedAction(IThreadedAction action);

        Task AwaitSynchronizedAction(IThreadedAction actionToWait);
    }
}

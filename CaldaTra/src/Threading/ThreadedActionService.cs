namespace CaldaTra.Threading;

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;

/// <summary>
/// A service that handles actions between threads and serializes them to the main engine thread 
/// </summary>
public class ThreadedActionService : BaseService
{
    IThreadingSyncSystem threadingSystem;
    /// <param name="PassPriority">Which priority this pass should execute on</param>
    /// <param name="systemProvider">Provider of the engine systems</param>
    public ThreadedActionService(int PassPriority, ISystemProvider systemProvider) : base("ThreadedActionService", PassPriority, systemProvider)
    {
        threadingSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
    }
    public override void Service(EngineInstance Engine, GameTime time)
    {
        base.Service(Engine, time);

        // The queue handed back is a snapshot, so actions registered while these run wait for the
        // next pass and are not run in this loop.
        Queue<IThreadedAction> actionQue = threadingSystem.DequeueActions();
        int actionCount = actionQue.Count;
        for (int i = 0; i < actionCount; i++)
        {
            IThreadedAction action = actionQue.Dequeue();
            // An exception thrown here stops the loop, and the rest of this snapshot is then lost
            // because the shared queue was already cleared.
            action.DoAction();
        }

    }
}

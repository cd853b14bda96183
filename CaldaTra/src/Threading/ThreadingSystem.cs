/*
 * Collects actions from any thread into one queue guarded by a lock and hands them over in batches
 * for the engine to run. RegisterThreadedAction enqueues fire-and-forget work.
 * AwaitSynchronizedAction wraps work in an AwaitableThreadedAction whose task is not started until
 * its DoAction runs it, so the caller's await resumes only after the action has run.
 * DequeueActions swaps out everything queued so far.
 */
using System;
using System.Threading.Tasks;

namespace CaldaTra.Threading
{
    using System.Collections.Generic;
    using CaldaTra.Engine;
    using CaldaTra.Engine.Services;
    using CaldaTra.Engine.Systems;

    public class ThreadingSyncSystem : IThreadingSyncSystem, ISystem
    {
        public ThreadingSyncSystem()
        {
            queuedActions = new Queue<IThreadedAction>();
            _lock = new object();
        }

        private object _lock;
        Queue<IThreadedAction> queuedActions;

        ISystemProvider systemProvider;
        IAnalyticsSystem analytics;
        ILogSystem log;

        public void Initialize(ISystemProvider provider)
        {
        }

        public void PostInitialize(ISystemProvider provider)
        {
            // Analytics and log stay null until this runs, and each AwaitableThreadedAction
            // captures whatever values they hold when it is created.
            systemProvider = provider;
            analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            log = systemProvider.GetSystem<ILogSystem>();
        }

        public Queue<IThreadedAction> DequeueActions()
        {
            // Copy and clear happen under the same lock as both enqueue methods, so nothing can be
            // added between them; an action registered while a returned batch runs waits in the
            // fresh queue for the next drain.
            lock (_lock)
            {
                Queue<IThreadedAction> actionsToDo = new Queue<IThreadedAction>(queuedActions);
                queuedActions.Clear();
                return actionsToDo;
            }
        }

        public void RegisterThreadedAction(IThreadedAction action)
        {
            lock (_lock)
            {
                queuedActions.Enqueue(action);
            }
        }

        public Task AwaitSynchronizedAction(IThreadedAction actionToWait)
        {
            AwaitableThreadedAction action = null;

            lock (_lock)
            {
                action = new AwaitableThreadedAction(actionToWait, analytics, log);
                queuedActions.Enqueue(action);
            }

            return action.SyncTask;
        }
    }

    internal class AwaitableThreadedAction : IThreadedAction
    {
        IAnalyticsSystem analytics;
        ILogSystem log;

        public AwaitableThreadedAction(IThreadedAction threadedAction, IAnalyticsSystem analytics, ILogSystem log)
        {
            ThreadedAction = threadedAction;
            this.analytics = analytics;
            this.log = log;

            // The task is built but not started; RunSynchronously in DoAction is what runs it. An
            // exception from the wrapped action is caught inside the task, logged and reported, so
            // the task still completes normally for whoever awaits it.
            SyncTask = new Task(() =>
            {
                try
                {
                    ActuallyDoMethod();
                }
                catch(Exception ex)
                {
                    string crashLog = $"Encountered exception {ex} while running awaitable task, reporting and dropping out";

                    log.LogCritical(crashLog);
                    analytics.CrashLog(crashLog);
                    analytics.CrashRecordException(ex);
                }

            });
        }

        /// <summary>
        /// This method should always be called on the main thread!
        /// </summary>
        public void DoAction()
        {
            try
            {
                SyncTask.RunSynchronously();
                SyncTask.Wait();
            }
            catch(Exception)
            {
            }
        }

        void ActuallyDoMethod()
        {
            ThreadedAction.DoAction();
        }

        public Task SyncTask { get; private set; }
        public IThreadedAction ThreadedAction { get; private set; }
    }
}

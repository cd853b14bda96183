/*
 * Typed variant of the progress model: it runs a method that returns a value and hands that value
 * back through the transition intent. HandleMethodStart runs the method on a long-running task,
 * passing this model as its ITaskReportingContext, and unwraps the nested task to get the result.
 * It then posts completion or failure to the threading sync system. On success the intent, if
 * present, gets Success and the result as ResultValue, and the screen transitions back.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using System;
using System.Threading.Tasks;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Threading;

namespace CaldaTra.UI.Widgets.Complex
{
    public class NotifyingRecursiveProgressBarModel<T> : NotifyingRecursiveProgressBarModel
    {
        private Func<ITaskReportingContext,Task<T>> typedMethodToCall = null;

        public NotifyingRecursiveProgressBarModel(ScreenManager screenManager, Func<ITaskReportingContext,Task<T>> typedMethodToCall, ISystemProvider systemProvider)
            : base(screenManager, null, systemProvider)
        {
            this.typedMethodToCall = typedMethodToCall;
        }

        protected async override Task HandleMethodStart() 
        {
            try
            {
                // StartNew with an async lambda yields a task of a task. The first await gets the
                // inner Task<T>, and awaiting that gives the result, so exceptions from the method
                // reach the catch.
                var task = await Task.Factory.StartNew<Task<T>>(async ()=> 
                {
                    return await typedMethodToCall.Invoke(this);
                }, TaskCreationOptions.LongRunning);
                var res = await task;
                threadingSync.RegisterThreadedAction(new ThreadedActionParameters<T>( HandleActionCompletionTyped, res));
            }
            catch (Exception e)
            {
                threadingSync.RegisterThreadedAction(new ThreadedActionParameters<Exception>(HandleActionFailure, e));
            }
        }

        private void HandleActionCompletionTyped(T result)
        {
            if (this.sourceIntent != null)
            {
                this.sourceIntent.IntentResult = TransitionIntentResult.Success;
                this.sourceIntent.ResultValue = result;
            }
            // Transitions back even when sourceIntent is null, in which case no result is
            // attached.
            screenManager.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }
    }
}

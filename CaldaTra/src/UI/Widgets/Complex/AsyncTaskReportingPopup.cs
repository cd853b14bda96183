/*
 * Runs a list of named asynchronous jobs one after another on a long-running background task,
 * while a popup shows the name of the current job and adds one bar segment for each job it starts.
 * Showing the screen starts the work: TransitionedToWithIntent keeps the incoming intent and
 * starts the loop. Every UI change goes back through the threading sync system rather than
 * touching controls from the worker. When all jobs finish, the intent is marked Success and the
 * screen transitions back. The first exception stops the loop and returns Failed, with the
 * exception and the job that threw.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using System.Threading.Tasks;
using System;
using CaldaTra.Threading;
using CaldaTra.Engine.Binding;
using Microsoft.Xna.Framework;

namespace CaldaTra.UI.Widgets.Complex
{
    public class AsyncTaskReportingPopup : UIControl
    {
        /// <summary>
        /// Used from the worker to run the text and bar updates through the sync system, and to
        /// post the final success or failure handler.
        /// </summary>
        private IThreadingSyncSystem threadSyncSystem = null;
        /// <summary>
        /// Intent received on transition; its result fields are filled in just before transitioning
        /// back.
        /// </summary>
        private TransitionIntent sourceIntent = null;

        /// <summary>
        /// Jobs in run order; this keeps a reference to the caller's list, which is read only when
        /// the work starts.
        /// </summary>
        private List<AsyncTaskReportingTask> actionsToRun = null;
        private TextBlock textText = null;
        private StackPanel progressStack = null;
        /// <summary>
        /// Label of the job in progress, set by AddProgressText and read and cleared by
        /// FinishProgressText.
        /// </summary>
        private TextBlock currentProgressText = null;
        private StackPanel progressBarStack = null;

        public AsyncTaskReportingPopup(List<AsyncTaskReportingTask> actionsToRun, ISystemProvider systemProvider) : base(systemProvider)
        {
            threadSyncSystem = systemProvider.GetSystem<IThreadingSyncSystem>();

            this.actionsToRun = actionsToRun;

            this.UIStyleVariant = 3;

            textText = new TextBlock(systemProvider);
            textText.Height = 0.2f;
            textText.Width = 0.5f;
            textText.Y = 0.6f;
            textText.TextHorizontalJustification = HorizontalAlignment.Center;
            textText.X = 0.25f;

            progressStack = new StackPanel(systemProvider);
            progressStack.Direction = StackPanelDirection.Vertical;
            progressStack.Y = 0.2f;
            progressStack.Height = 0.8f;

            // Horizontal strip that gains one segment per started job, so its fill shows how many
            // jobs have begun.
            progressBarStack = new StackPanel(systemProvider);
            progressBarStack.Direction = StackPanelDirection.Horizontal;
            progressBarStack.Width = 0.8f;
            progressBarStack.Height = 0.1f;
            progressBarStack.Y = 0.8f;
            progressBarStack.X = 0.1f;
            progressBarStack.UIStyleVariant = 1;
            progressBarStack.StackSpacing = 0.01f;
            progressBarStack.BackgroundSkinColor = new Color(134, 136, 138);
            this.AddChild(progressBarStack);


            this.AddChild(textText);
            this.AddChild(progressStack);
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            // Stored before StartWork so that the success and failure handlers have an intent to
            // fill in.
            this.sourceIntent = intent;
            // Not awaited: the transition returns at once while the jobs run in the background.
            StartWork();
        }

        private async Task StartWork()
        {
            await Task.Factory.StartNew(async () => 
            {
                // Tracks the running job so a failure can name it; it stays null if the exception
                // comes before the first job, e.g. when actionsToRun is null.
                AsyncTaskReportingTask curTask = null;
                try 
                {
                    foreach (var x in actionsToRun) 
                    {
                        curTask = x;
                        // Both UI updates are awaited through the sync system, so the label and
                        // bar segment are in place before the job itself starts.
                        await threadSyncSystem.AwaitSynchronizedAction(new ThreadedActionParameters<string>(UpdateText, x.TaskName));
                        await threadSyncSystem.AwaitSynchronizedAction(new ThreadedActionParameters<string>(AddProgressText, x.TaskName));
                        // A job that throws jumps to the catch, so the jobs after it never run.
                        await x.TaskToDo();
                    }
                    // signal that they are done
                    this.threadSyncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(ThreadSafeHandleTaskSuccess));
                } 
                catch (Exception e) 
                {
                    // Posted rather than awaited, like the success signal; the handler fills the
                    // intent with Failed, the exception and the job.
                    this.threadSyncSystem.RegisterThreadedAction(new ThreadedActionParameters<Exception, AsyncTaskReportingTask>(ThreadSafeHandleTaskFail, e, curTask));
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Runs through the sync system after every job has finished; with an empty list this
        /// happens right away.
        /// </summary>
        private void ThreadSafeHandleTaskSuccess() 
        {
            this.sourceIntent.IntentResult = TransitionIntentResult.Success;
            this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }

        /// <summary>
        /// The caller reads the exception and the failed job from ResultValue as an
        /// AsyncTaskReportingPopupIntentResult.
        /// </summary>
        private void ThreadSafeHandleTaskFail(Exception ex, AsyncTaskReportingTask failedTask)
        {
            this.sourceIntent.IntentResult = TransitionIntentResult.Failed;

            this.sourceIntent.ResultValue = new AsyncTaskReportingPopupIntentResult() 
            {
                ExceptionIfFailed = ex,
                FailedTask = failedTask
            };

            this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }

        private void UpdateText(string newText) 
        {
            textText.Text = newText;
        }

        /// <summary>
        /// Builds a label with the job name and a UTC time stamp and remembers it for
        /// FinishProgressText, then appends a fixed-width bar segment to progressBarStack.
        /// </summary>
        private void AddProgressText(string taskName) 
        {
            var newLabel = new TextBlock(systemProvider);
            newLabel.Text = taskName + " : " + DateTime.UtcNow.ToString("HH:mm:ss:ffffff-", System.Globalization.CultureInfo.InvariantCulture);
            newLabel.Height = 0.2f;
            currentProgressText = newLabel;

            var btn1 = new UIControl(systemProvider);
            btn1.Width = 0.2f;
            btn1.Height = 0.9f;
            btn1.Y = 0.05f;
            btn1.UIStyleVariant = 1;
            btn1.BackgroundSkinColor = new Color(67, 76, 109);
            this.progressBarStack.AddChild(btn1);
        }

        /// <summary>
        /// Expects currentProgressText to have been set by an earlier AddProgressText; clearing it
        /// means each label is finished once.
        /// </summary>
        private void FinishProgressText(long elapsedMillis) 
        {
            currentProgressText.Text += " Finished at " + DateTime.UtcNow.ToString() + " Elapsed: "+ elapsedMillis.ToString();
            currentProgressText = null;
        }

        /// <summary>
        /// Creates the popup and a new intent carrying the code and source value; the jobs start
        /// when the screen manager calls TransitionedToWithIntent.
        /// </summary>
        public static void ConstructAndTransitionToAsyncTaskReportingPopup(int intentTransitionCode, object sourceIntentValue, List<AsyncTaskReportingTask> actionsToRun, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            var popup = new AsyncTaskReportingPopup(actionsToRun, systemProvider);

            var transitionIntent = new TransitionIntent(intentTransitionCode, sourceIntentValue);

            screenManager.TransitionToNewScreenForControl(popup, null, null, transitionIntent);
        }

        /// <summary>
        /// Result value for a Failed intent only; a successful run does not set ResultValue.
        /// </summary>
        public class AsyncTaskReportingPopupIntentResult 
        {
            public Exception ExceptionIfFailed { get; set; }
            public AsyncTaskReportingTask FailedTask { get; set; }
        }
    }

    /// <summary>
    /// Pairs a display name with a factory for the work; TaskToDo is invoked only when the loop
    /// reaches it, so creating this object starts nothing.
    /// </summary>
    public class AsyncTaskReportingTask 
    { 
        public string TaskName { get; set; }
        public Func<Task> TaskToDo { get; set; }

        public AsyncTaskReportingTask(string taskName, Func<Task> taskToDo) 
        {
            this.TaskName = taskName;
            this.TaskToDo = taskToDo;
        }
    }
}

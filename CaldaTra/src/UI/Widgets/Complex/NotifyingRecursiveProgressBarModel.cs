/*
 * Drives a nested loading screen. It runs a supplied asynchronous method on a long-running
 * background task and gives it this object as the reporting context, so the method can push and
 * pop task layers and start simple tasks. Each report is queued through the threading sync system
 * and applied later to NotifyingTaskLayers, whose last entry is the current deepest layer. Each
 * layer sizes its child tasks as equal fractions of its expected child count. When the method
 * finishes or throws, completion or failure is queued the same way, the outcome is written to the
 * intent that opened the screen, and the screen transitions back. A random message from
 * LoadScreenStrings is shown in the meantime.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaldaTra.UI.Widgets.Complex
{
    /// <summary>
    /// Holds a fixed list of loading-screen messages and hands out one of them at random.
    /// </summary>
    internal class LoadScreenStrings
    {
        private List<string> listofLoadingMessages;

        public LoadScreenStrings()
        {
            listofLoadingMessages = new List<string>()
            {
                "Just because you can doesn't mean you should.",
                "Pretend there is a snappy little tune playing here. Kind of like boop boop bop beep boop. But with feeling.",
                "Alright here is the deal. I don't make deals. No exceptions.",
                "Every puppy is the best puppy.",
                "I refuse to use this message space for anything useful.", 
                "Loading loading loading loading loading loading loading...",
                "'This app sucks who made this omg.'" +Environment.NewLine+ " -Fuzzypineapple (5 stars)",
                "There doesn't always have to be a reason",
                "Tip #47: Don't read tip #46. You are just going to have to trust us on this one.",
                "I wonder what it would be like to be a pilot. Flying in the air. No pants.",
                "And the winner is...... sonics box music.",
                "Coffee",
                "If your bullets are exploding right when you shoot, try making the collider a little smaller.",
                "Cheese is green on Thursdays",
                "Water the odds. Always water the odds.",
                "Pocket Game Developer is out of beta but you might not realize it.",
                "Why is it better to get someone right between the eyes. Decisions aren't that hard just pick an eye.",
                "You think this is bad, just wait till we release scripting.",
                "One time I was sleeping in my room.",
                "Loading message failed to load. Get it?! This is a loading message!! It's a joke! Haaaa",
                "Loading the loading message..",
                "she's so fierce she makes me want to wear heels and never smile",
                "It's so complex it should be called rocket game developer",
                "I have a degree in science but it's not very good.",
                "Beans on toast",
                "O Canada",
                "Maple Syrup",
                "I added this loading message because I was in a hurry.",
                "Half baked and deep fried - marshmallow lasagna.",
                "Rocket Game Developer"
            };
        }
        /// <summary>
        /// Creates a new Random on each call, and Next(Count) yields an index from 0 to Count - 1,
        /// so every message in the list can be returned.
        /// </summary>
        public string returnRandomString()
        {
            Random rnd = new Random();
            int randomNextInt = rnd.Next(listofLoadingMessages.Count);

            //select from the listofloadingmessages
            return listofLoadingMessages[randomNextInt];
        }
    }

    public class NotifyingRecursiveProgressBarModel : BasePropertyChangeNotifier, ITaskReportingContext, ITransitionEventDataContext
    {
        /// <summary>
        /// One level of the nested progress display: a named task with an estimated number of
        /// children and the simple tasks added under it so far.
        /// </summary>
        public class TaskLayerModel
        {
            public string TaskName { get; set; }
            /// <summary>
            /// ChildEstimate keeps the caller's estimate, while CurrentNumberOfChildren is the
            /// divisor used for widths and changes only once the estimate is exceeded.
            /// </summary>
            public int ChildEstimate { get; set; }
            public int CurrentNumberOfChildren { get; set; }
            /// <summary>
            /// Set when the first child beyond the estimate arrives and never cleared; after that,
            /// every add grows the divisor by one.
            /// </summary>
            private bool countWasWrong;
            public NotifyingList<SimpleTaskModel> ChildTasks { get; set; }

            public TaskLayerModel(string taskName, int childEstimate)
            {
                this.TaskName = taskName;
                this.countWasWrong = false;
                this.ChildTasks = new NotifyingList<SimpleTaskModel>();
                this.ChildEstimate = childEstimate;
                this.CurrentNumberOfChildren = childEstimate;
            }

            /// <summary>
            /// Adds a child and sets widths so the children split the layer evenly. With an
            /// estimate of 2, the first two children each get 1/2. The third makes Count 3 exceed
            /// 2, so the divisor jumps to 4 and all three children become 1/4. A fourth raises the
            /// divisor to 5 and all four become 1/5. An estimate of 0 sends the first child
            /// straight into the overflow branch at 1/2, so a zero divisor is never used here.
            /// </summary>
            public void AddChildTask(SimpleTaskModel toAdd)
            {
                ChildTasks.Add(toAdd);
                if (countWasWrong)
                {
                    CurrentNumberOfChildren++;
                    foreach (SimpleTaskModel smTask in ChildTasks)
                    {
                        smTask.UpdateStackWidthFromParentTotalCount(CurrentNumberOfChildren);
                    }
                }
                else if (ChildTasks.Count > CurrentNumberOfChildren)
                {
                    //FIRST TIME ERROR FOUND
                    countWasWrong = true;
                    // Count + 1 reserves one slot more than there are children, so the widths add
                    // up to less than one, for example 3/4 with three children.
                    CurrentNumberOfChildren = ChildTasks.Count + 1;
                    foreach (SimpleTaskModel smTask in ChildTasks)
                    {
                        smTask.UpdateStackWidthFromParentTotalCount(CurrentNumberOfChildren);
                    }
                }
                else
                {
                    // While the layer is within the estimate, only the new child needs a width,
                    // because the existing children already use the same divisor.
                    toAdd.UpdateStackWidthFromParentTotalCount(CurrentNumberOfChildren);
                }
            }
        }

        /// <summary>
        /// A leaf entry whose StackWidth is its share of the parent layer's width.
        /// </summary>
        public class SimpleTaskModel : BasePropertyChangeNotifier
        {
            public string TaskName { get; set; }
            public float StackWidth { get; private set; }

            public SimpleTaskModel(string taskName)
            {
                this.TaskName = taskName;
            }

            /// <summary>
            /// The width is 1 divided by the count, so a count of 4 gives 0.25. The change is
            /// announced so that bound views can resize.
            /// </summary>
            public void UpdateStackWidthFromParentTotalCount(int parentTotalCount)
            {
                StackWidth = 1f / parentTotalCount;
                NotifyPropertyChange("StackWidth");
            }
        }

        private NotifyingList<TaskLayerModel> notifyingTaskLayers;
        public NotifyingList<TaskLayerModel> NotifyingTaskLayers
        {
            get { return notifyingTaskLayers; }
            set
            {
                notifyingTaskLayers = value;
                NotifyPropertyChange("NotifyingTaskLayers");
            }
        }

        /// <summary>
        /// Holds only the first layer ever pushed; firstFilled keeps later pushes out of it.
        /// </summary>
        private NotifyingList<TaskLayerModel> firstLayerOFTasks;
        public NotifyingList<TaskLayerModel> FirstLayerOfTasks
        {
            get { return firstLayerOFTasks; }
            set { firstLayerOFTasks = value; NotifyPropertyChange("FirstLayerOfTasks"); }
        }

        private string currentLoadMessage;
        public string CurrentLoadMessage
        {
            get { return currentLoadMessage; }
            set
            {
                currentLoadMessage = value; NotifyPropertyChange("CurrentLoadMessage");
            }
        }

        /// <summary>
        /// The layer that simple tasks and nested pushes attach to. It is kept equal to the last
        /// entry of NotifyingTaskLayers, or null when that list is empty.
        /// </summary>
        private TaskLayerModel currentDeepestTaskLayer;

        /// <summary>
        /// The work to run; it receives this object to report its progress through.
        /// </summary>
        private Func<ITaskReportingContext, Task> methodToCall;
        protected ScreenManager screenManager;
        protected ISystemProvider systemProvider;
        protected IThreadingSyncSystem threadingSync;
        protected TransitionIntent sourceIntent;


        /// <summary>
        /// Looks up the threading sync and analytics systems once, starts with no layers, and picks
        /// the load message once for the life of the screen.
        /// </summary>
        public NotifyingRecursiveProgressBarModel(ScreenManager screenManager, Func<ITaskReportingContext, Task> methodToCall, ISystemProvider systemProvider)
        {
            this.screenManager = screenManager;
            this.methodToCall = methodToCall;
            this.systemProvider = systemProvider;
            this.threadingSync = systemProvider.GetSystem<IThreadingSyncSystem>();
            this.analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            this.currentDeepestTaskLayer = null;

            NotifyingTaskLayers = new NotifyingList<TaskLayerModel>();
            FirstLayerOfTasks = new NotifyingList<TaskLayerModel>();
            LoadScreenStrings src = new LoadScreenStrings();
            CurrentLoadMessage = src.returnRandomString();
        }

        //from TransitionEventDataContext
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            //shouldn't return. but if we do lets just ignore it for now.
        }

        /// <summary>
        /// Stores the intent so the result can be written back to it, then starts the work without
        /// awaiting it. This method therefore returns while the work runs, and errors are handled
        /// inside HandleMethodStart.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            this.sourceIntent = intent;

            HandleMethodStart();
        }

        protected virtual async Task HandleMethodStart()
        {
            try
            {
                // StartNew with an async lambda yields a task that wraps the lambda's own task,
                // and awaiting it produces that inner task. LongRunning tells the default
                // scheduler that the work may run for a long time.
                Task backgroundMethodTask = await Task.Factory.StartNew(async () =>
                {
                    await methodToCall(this);
                }, TaskCreationOptions.LongRunning);

                // Awaiting the inner task waits for methodToCall to finish and rethrows any
                // exception it raised, so failures reach the catch below.
                await backgroundMethodTask;

                // Completion is queued through the threading sync system rather than run here,
                // because this continuation may be on a background thread.
                threadingSync.RegisterThreadedAction(new ThreadedActionSimpleAction(HandleActionCompletion));
            }
            catch (Exception e)
            {
                // Failures, including any thrown while starting the task, are queued the same way,
                // with the exception passed as the action's parameter.
                threadingSync.RegisterThreadedAction(new ThreadedActionParameters<Exception>(HandleActionFailure, e));
            }
        }

        /// <summary>
        /// Marks the intent as successful when one was supplied, then returns to the previous
        /// screen; a null intent is passed back unchanged.
        /// </summary>
        private void HandleActionCompletion()
        {
            if (sourceIntent != null)
            {
                sourceIntent.IntentResult = TransitionIntentResult.Success;
            }

            screenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        /// <summary>
        /// Records the exception with analytics, stores it on the intent as the result value with a
        /// Failed result, and returns to the previous screen.
        /// </summary>
        protected void HandleActionFailure(Exception ex)
        {
            analytics.CrashRecordException(ex);
            if (sourceIntent != null)
            {
                sourceIntent.IntentResult = TransitionIntentResult.Failed;
                sourceIntent.ResultValue = ex;
            }

            screenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        //called from another thread
        public void PopTaskLayer()
        {
            // Each reporting call only queues its work through the threading sync system. As a
            // result, the layer lists and currentDeepestTaskLayer change only inside registered
            // actions, never directly on the caller's thread.
            threadingSync.RegisterThreadedAction(new ThreadedActionSimpleAction(() => AsyncSafePopTaskLayer()));
        }

        /// <summary>
        /// subTaskCount defaults to 1 and becomes the new layer's child estimate.
        /// </summary>
        public void PushNewTaskLayer(string taskName, int subTaskCount = 1)
        {
            threadingSync.RegisterThreadedAction(new ThreadedActionSimpleAction(() => AsyncSafePushTaskLayer(taskName, subTaskCount)));
        }

        public void StartSimpleTask(string taskName)
        {
            threadingSync.RegisterThreadedAction(new ThreadedActionSimpleAction(() => AsyncSafeStartSimpleTask(taskName)));
        }
        bool firstFilled = false;
        private IAnalyticsSystem analytics;
        /// <summary>
        /// When a layer already exists, pushing also adds a simple task of the same name to it, so
        /// the nested work fills one slot of its parent. The new layer then becomes the deepest.
        /// </summary>
        private void AsyncSafePushTaskLayer(string taskName, int subTaskCount)
        {
            if (currentDeepestTaskLayer != null)
            {
                analytics.CrashLog("Starting brand new async task of " + taskName);
                this.currentDeepestTaskLayer.AddChildTask(new SimpleTaskModel(taskName));
            }
            else
            {
                analytics.CrashLog("Pushing nested async task " + taskName);
            }

            currentDeepestTaskLayer = new TaskLayerModel(taskName, subTaskCount);

            NotifyingTaskLayers.Add(currentDeepestTaskLayer);
            // Only the first push ever reaches FirstLayerOfTasks. The flag is never reset, so a
            // top-level push made after every layer has been popped is not added.
            if (!firstFilled)
            {
                FirstLayerOfTasks.Add(currentDeepestTaskLayer);
                firstFilled = true;
            }
        }

        /// <summary>
        /// Expects at least one layer. It removes the last layer and makes the new last layer, or
        /// null, the current deepest. The parent keeps the slot that was added for the popped
        /// layer.
        /// </summary>
        private void AsyncSafePopTaskLayer()
        {
            TaskLayerModel poppedLayer = this.NotifyingTaskLayers[NotifyingTaskLayers.Count - 1];
            analytics.CrashLog("Popping nested task " + poppedLayer.TaskName);
            this.NotifyingTaskLayers.RemoveAt(NotifyingTaskLayers.Count - 1);

            if (this.NotifyingTaskLayers.Count > 0)
            {
                this.currentDeepestTaskLayer = this.NotifyingTaskLayers[NotifyingTaskLayers.Count - 1];
            }
            else
            {
                this.currentDeepestTaskLayer = null;
            }
        }

        /// <summary>
        /// Requires a pushed layer that has not been popped yet; with none, currentDeepestTaskLayer
        /// is null and this call throws NullReferenceException.
        /// </summary>
        private void AsyncSafeStartSimpleTask(string taskName)
        {
            analytics.CrashLog("Starting simple task " + taskName);
            currentDeepestTaskLayer.AddChildTask(new SimpleTaskModel(taskName));
        }
    }
}

/*
 * Wraps a Task<TResult> so that its state can be read as properties and watched through
 * SimplePropertyChanged. Nothing is observed until StartTask runs, either from the constructor
 * with autoStart or later. A running task is awaited in the background, and once it finishes,
 * HandleTaskCompletion is handed to the threading sync system. A task that has already finished
 * raises the notifications at once on the caller's thread.
 */
using CaldaTra.Threading;
using System;
using System.Threading.Tasks;

namespace CaldaTra.Engine.Binding
{
    public class NotifyTaskCompletionModel<TResult> : ISimplePropertyChangeNotifier
    {
        public event EventHandler<SimplePropertyChangeEventArgs> SimplePropertyChanged;

        private IThreadingSyncSystem syncSystem;
        public Task<TResult> Task { get; private set; }
        /// <summary>
        /// Returns default(TResult) unless the task ran to completion, so reading it on a faulted
        /// or canceled task does not throw.
        /// </summary>
        public TResult Result    {
            get {
                return (Task.Status == TaskStatus.RanToCompletion) ? Task.Result : default(TResult);
            }
        }
        public TaskStatus Status { get { return Task.Status; } }
        public bool IsCompleted  { get { return Task.IsCompleted; } }
        public bool IsNotCompleted { get { return !Task.IsCompleted; } }
        public bool IsSuccessfullyCompleted {
            get { return Task.Status == TaskStatus.RanToCompletion; }
        }

        public bool IsCanceled   { get { return Task.IsCanceled; } }
        public bool IsFaulted    { get { return Task.IsFaulted; } }
        public AggregateException Exception { get { return Task.Exception; } }
        /// <summary>
        /// Null unless the task faulted; otherwise it is the first exception wrapped in the
        /// AggregateException.
        /// </summary>
        public Exception InnerException {
            get { return (Exception == null) ? null : Exception.InnerException; }
        }
        public string ErrorMessage       {
            get { return (InnerException == null) ? null : InnerException.Message; }
        }

        public NotifyTaskCompletionModel(Task<TResult> task, IThreadingSyncSystem syncSystem, bool autoStart = false)
        {
            this.syncSystem = syncSystem;
            Task = task;
            if (autoStart) {
                StartTask();
            }
        }

        public void StartTask()
        {
            if (!Task.IsCompleted)
            {
                _ = WatchTaskAsync(Task);
            }
            else
            {
                HandleTaskCompletion();
            }
        }

        /// <summary>
        /// Exceptions are swallowed here because the outcome is read back from the task itself. The
        /// action is queued whether the task succeeded, faulted or was canceled.
        /// </summary>
        private async Task WatchTaskAsync(Task task)
        {
            try { await task; }
            catch { }

            syncSystem.RegisterThreadedAction(new ThreadedActionSimpleAction(HandleTaskCompletion));
        }

        /// <summary>
        /// Raises nothing when no handler is attached. Always reports Status, IsCompleted and
        /// IsNotCompleted, then only the properties for the outcome: IsCanceled, or the four error
        /// properties, or IsSuccessfullyCompleted and Result.
        /// </summary>
        private void HandleTaskCompletion()
        {
            if (SimplePropertyChanged == null)
                return;

            SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.Status)));
            SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.IsCompleted)));
            SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.IsNotCompleted)));
            if (Task.IsCanceled) {
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.IsCanceled)));
            } else if (Task.IsFaulted) {
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.IsFaulted)));
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.Exception)));
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.InnerException)));
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.ErrorMessage)));
            } else {
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.IsSuccessfullyCompleted)));
                SimplePropertyChanged(this, new SimplePropertyChangeEventArgs(nameof(this.Result)));
            }
        }
    }
}

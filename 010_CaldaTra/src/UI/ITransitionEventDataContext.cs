using System;

namespace CaldaTra.UI
{
    /// <summary>
    /// Interface to be applied to a data context used
    /// </summary>
    public interface ITransitionEventDataContext
    {
        /// <summary>
        /// Called when a transtion returns to a given dataContext with a 
        /// </summary>
        /// <param name="intent"></param>
        void TransitionReturnedWithIntentResult(TransitionIntent intent);

        /// <summary>
        /// Called when a screen containing this datacontext is transited to with a given transition intent
        /// </summary>
        /// <param name="intent"></param>
        void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager);
    }

    /// <summary>
    /// Enum that determines the type of result for a transition
    /// </summary>
    public enum TransitionIntentResult
    {
        /// <summary>
        /// The outcome passed back to the screen that started the transition.
        /// </summary>
        Success,
        Failed,
        Canceled
    }
}

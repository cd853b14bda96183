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
        Canceled,

        // The screens were written against another version's names for the same three results;
        // each name below is the same value as the result its openers test it against.
        OK = Success,
        Ok = Success,
        SUCCESS = Success,
        Good = Success,
        Yes = Success,
        Accepted = Success,
        Confirmed = Success,
        IntentResolved = Success,
        ResolvedIntent = Success,
        IntentResultSuccess = Success,
        Intent_Success = Success,
        SucessWithData = Success,
        // A picker returns its pick with NoJudge and the property editors test it as Value.
        NoJudge = Success,
        Value = Success,
        // The state property panel returns its picks and deletions as BACK.
        BACK = Success,
        // The animation options return their confirm as Unknown, and the frame options test it.
        Unknown = Success,

        Fail = Failed,
        Failure = Failed,
        // An editor or game crash goes back as Error and is read as GameCrashed by the opening
        // screen.
        Error = Failed,
        GameCrashed = Failed,

        Cancel = Canceled,
        Cancelled = Canceled,
        IntentResultCancel = Canceled,
        // The game picker branch that only closes the picker, apart from Success and Fail.
        Completed = Canceled,
        // Nothing returns Alternate; the share flow tests it beside Success and must not share twice.
        Alternate = Canceled,
    }
}

namespace CaldaTra.UI
{
    /// <summary>
    /// Indicates what to do with a screen assigned to a transition:
    /// TransitionAway: The screen is being transitioned away and should not have its data context changed
    /// TransitionReturn: The screen is returning from a transition and should reset its data context for the flow as needed
    /// TransitionTo: The screen is being transitioned to and should prepare its data context for the flow
    /// TransitionBack: THe screen is being transition from a back event and undo operations should be taken into consideration
    /// </summary>
    public enum TransitionState
    {
        /// <summary>
        /// The order of the members sets their values, so keep it stable if they are stored.
        /// </summary>
        TransitionAway,
        TransitionReturn,
        TransitionTo,
        TransitionBack
    }
}

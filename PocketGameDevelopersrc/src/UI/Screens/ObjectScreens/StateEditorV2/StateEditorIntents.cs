namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2
{
    /// <summary>
    /// Intent codes of the state editor.
    /// </summary>
    public static class StateEditorIntents
    {
        /// <summary>
        /// Create a state of the picked type, delete the returned state, delete the returned
        /// transition.
        /// </summary>
        public enum StateEditorIntentCodes : uint
        {
            Intent_CreateNewState = 1,
            Intent_DeleteState,
            Intent_DeleteTransition,
        }
    }
}

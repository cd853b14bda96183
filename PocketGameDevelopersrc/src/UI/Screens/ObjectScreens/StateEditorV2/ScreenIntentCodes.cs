namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2
{
    /// <summary>
    /// Intent codes of the state property panel: the two steps of adding a transition (type picker,
    /// then state picker), deleting a state, and saving when a transition screen returns. The panel
    /// sits on the editor's screen, whose model hears the same returns, so these stay clear of
    /// StateEditorIntents' codes.
    /// </summary>
    public enum ScreenIntentCodes
    {
        LAUNCH_MODAL_GENERIC_PICKER = 11,
        LAUNCH_MODAL_GENERIC_STATE_PICKER,
        DELETE_STATE,
        TRANSITION_VM_NEEDS_SAVE,
        TRANSITION_VM_NEEDS_SAVE_AND_RETURN,
    }
}

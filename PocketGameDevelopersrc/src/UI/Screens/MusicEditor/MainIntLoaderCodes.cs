namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    /// <summary>
    /// Intent codes of the popups the track options screen opens; its
    /// TransitionReturnedWithIntentResult tells their answers apart by these codes.
    /// </summary>
    public enum MainIntLoaderCodes
    {
        DELETE_CHECK = 1,
        INSTRUMENT_PICK = 2,
        CHANGE_TO_DRUMTRACK = 3,
    }
}

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    /// <summary>
    /// Intent codes of the screens a music track opens; the track reads the result back by code.
    /// </summary>
    public enum MusicEditorScreenTransitionIntentType
    {
        EditTrackOptions = 1,
    }
}

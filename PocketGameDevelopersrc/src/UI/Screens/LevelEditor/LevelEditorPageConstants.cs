namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Intent codes of the screens the level editor opens; the values are the codes its return
    /// handlers (LevelEditorVM, LevelEditorScreen) check.
    /// </summary>
    public enum LevelEditorPageConstants
    {
        /// <summary>
        /// Return from the more-objects screen: the quick access bar is rebuilt.
        /// </summary>
        OBJECT_PICKER_INPUT_ID = 50,

        /// <summary>
        /// Return from the level's look editor (background colour, camera, music).
        /// </summary>
        BACKGROUND_COLOR_PICKER_ID = 71,

        /// <summary>
        /// The same editor opened from the UI editor.
        /// </summary>
        BACKGROUND_COLOR_PICKER_EDITOR_ID = 73,

        /// <summary>
        /// Return from the scene picker with the picked level or UI screen.
        /// </summary>
        SCENE_PICKER_INPUT_ID = 74,

        /// <summary>
        /// Play mode from the UI editor; its return goes back to the UI editor.
        /// </summary>
        UI_PLAY_MODE_RETURN_ID = 88,

        /// <summary>
        /// Play mode from the level editor: the scene is saved under this popup, then play starts.
        /// </summary>
        PLAY_MODE_RETURN_ID = 1006,
    }
}

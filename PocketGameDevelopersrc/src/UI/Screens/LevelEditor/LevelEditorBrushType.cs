/*
 * Brush modes for the level editor: drawing, erasing or moving.
 */
namespace PocketGameDeveloper.src.UI.Screens.LevelEditor {
    public enum LevelEditorBrushType {
        Draw,
        Erase,
        Move
    }
}

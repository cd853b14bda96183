
/*
 * Internal enum naming click phases: open, start, drag and finish.
 */
namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder {
    enum ClickState { open, start, drag, finish }
}

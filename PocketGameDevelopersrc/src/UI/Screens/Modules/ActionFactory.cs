using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Makes the commands of one sprite editor tool from the stroke in progress: the command that
    /// changes the sprite sheet, and the same edit drawn on the frame-sized preview while the
    /// finger is still down.
    /// </summary>
    public abstract class ActionFactory
    {
        /// <summary>
        /// The edit on the source texture, in sheet coordinates.
        /// </summary>
        public abstract ICommand Create(CurrentActionState action);

        /// <summary>
        /// The same edit on the preview texture, in frame coordinates.
        /// </summary>
        public abstract ICommand CreatePreview(CurrentActionState action);
    }
}

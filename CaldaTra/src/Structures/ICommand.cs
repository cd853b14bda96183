namespace CaldaTra.Structures
{
    /// <summary>
    /// Undoable command.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Undo should reverse everything Excecute did.
        /// </summary>
        void Excecute();

        void Undo();

        // make it clearer when we're asking for metadata changes to be made in an action
        // (like previous head UIControl has changed translation so other commands based off of the bounding rect need to update that
        // as well in the same action)
        void updateActionForDrawState(CurrentActionState action);
        /// <summary>
        /// The finishing counterpart of updateActionForDrawState.
        /// </summary>
        void updateActionForFinishState(CurrentActionState action);
    }
}

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// Reads typed text, reporting backspace and enter separately rather than as characters.
    /// </summary>
    public interface ICharacterKeyboardImplementer
    {
        /// <summary>
        /// Retrieves the last character typed as a string representation.
        /// </summary>
        /// <param name="backspace">True if backspace was pressed since the last update.</param>
        /// <param name="enter">True if enter was pressed since the last update.</param>
        /// <returns></returns>
        public string KeyboardInput(out bool backspace, out bool enter);
        /// <summary>
        /// Called once with the input system before input is read.
        /// </summary>
        public void Initialize(SInput input);
    }
}

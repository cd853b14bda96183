namespace CaldaTra.UI.Widgets
{
    /// <summary>
    /// Enum to contrl progress bar direction fill
    /// </summary>
    public enum ProgressBarDirection
    {
        /// <summary>
        /// Explicit values keep stored settings stable if the members are reordered.
        /// </summary>
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
    }
}

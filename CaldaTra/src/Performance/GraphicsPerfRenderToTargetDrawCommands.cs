namespace CaldaTra.Performance
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Render target draw command data
    /// </summary>
    public struct GraphicsPerfRenderToTargetDrawCommands : IGraphicsPerfEntry
    {
        /// <summary>
        /// Hash code of render target
        /// </summary>
        public int RenderTargetId;

        /// <summary>
        /// Number of commands hashed to this render target.
        /// </summary>
        public int NumberOfCommands;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfRenderToTargetDrawCommands"/> struct.
        /// </summary>
        /// <param name="renderTargetId">Render target identifier.</param>
        /// <param name="numberOfCommands">Number of commands.</param>
        public GraphicsPerfRenderToTargetDrawCommands(int renderTargetId, int numberOfCommands)
        {
            // Holds only two ints, so unlike the swap entries it keeps no graphics object alive.
            // Adding it to an IGraphicsPerfEntry list stores a boxed copy of the values.
            this.RenderTargetId = renderTargetId;
            this.NumberOfCommands = numberOfCommands;
        }

        /// <summary>
        /// Prints info about these draw commands.
        /// </summary>
        /// <returns>The string.</returns>
        public string PrintString()
        {
            // Both values print as plain numbers, as passed in.
            return string.Format("Drawing to Render Target ID {0} with {1} commands", this.RenderTargetId, this.NumberOfCommands);
        }
    }
}

namespace CaldaTra.Performance
{
    using Microsoft.Xna.Framework;
    using CaldaTra.Engine.ContentTypes;

    /// <summary>
    /// Shader data
    /// </summary>
    public struct GraphicsPerfShaderSwap : IGraphicsPerfEntry
    {
        /// <summary>
        /// Last shader used before swap
        /// </summary>
        public Shader LastShader;

        /// <summary>
        /// The new shader used in the next draw command.
        /// </summary>
        public Shader NewShader;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfShaderSwap"/> struct.
        /// </summary>
        /// <param name="lastShader">Last shader.</param>
        /// <param name="newShader">New shader.</param>
        public GraphicsPerfShaderSwap(Shader lastShader, Shader newShader)
        {
            // Holds references to both shaders, so a recorded swap keeps them reachable until the
            // entry leaves GraphicsPerfSystem's lists. Adding this struct to an IGraphicsPerfEntry
            // list stores a boxed copy.
            this.LastShader = lastShader;
            this.NewShader = newShader;
        }

        /// <summary>
        /// Prints info about this swap.
        /// </summary>
        /// <returns>The string.</returns>
        public string PrintString()
        {
            // A missing shader prints [null] and a shader with no Effect prints [null_effect].
            // Effect.Name is read only when both exist.
            return string.Format("Shader Swap: Old: {0} New: {1}", this.LastShader == null ? "[null]" : this.LastShader.Effect == null ? "[null_effect]" : this.LastShader.Effect.Name, this.NewShader == null ? "[null]" : this.NewShader.Effect == null ? "[null_effect]" : this.NewShader.Effect.Name);
        }
    }
}

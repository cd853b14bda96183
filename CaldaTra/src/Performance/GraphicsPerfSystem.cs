namespace CaldaTra.Performance
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.Xna.Framework;
    using CaldaTra.Engine.ContentTypes;
    using CaldaTra.Engine.Systems;

    /// <summary>
    /// Handles graphical performance in the engine and tracks some stats about the last frame
    /// </summary>
    public class GraphicsPerfSystem : IGraphicsPerfSystem, ISystem
    {
        /// <summary>
        /// The entries from the previous frame (to be printed out later)
        /// </summary>
        private List<IGraphicsPerfEntry> previousFrameEntries;

        /// <summary>
        /// The entries from the current frame
        /// </summary>
        private List<IGraphicsPerfEntry> currentFrameEntries;

        /// <summary>
        /// Debug calculations of FPS
        /// </summary>
        private float currentFPS;
        /// <summary>
        /// counterFrames counts frames since the last FPS update, and counterElapsed holds the game
        /// time they took. currentFPS stays 0 until more than one second has passed.
        /// </summary>
        private int counterFrames;
        private TimeSpan counterElapsed = TimeSpan.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfSystem"/> class.
        /// </summary>
        public GraphicsPerfSystem() : base()
        {
            this.previousFrameEntries = new List<IGraphicsPerfEntry>();
            this.currentFrameEntries = new List<IGraphicsPerfEntry>();
        }

        /// <summary>
        /// Initialize the instance in anything that refers to other systems
        /// </summary>
        /// <param name="provider">Service/System Provider</param>
        public void Initialize(ISystemProvider provider)
        {

        }

        /// <summary>
        /// Post initialize the instance in anything that refers to itself, be warned 
        /// however as its working with provider systems which have already been created
        /// and potentially themselves do not have all shared systems created
        /// </summary>
        /// <param name="provider">Service/System Provider</param>
        public void PostInitialize(ISystemProvider provider)
        {

        }

        /// <summary>
        /// Starts the render frame.
        /// </summary>
        public void StartRenderFrame()
        {

        }

        /// <summary>
        /// Ends the render frame.
        /// </summary>
        public void StopRenderFrame(GameTime gameTime)
        {
            // The lists are reused rather than swapped, so the objects returned by
            // PreviousFrameEntries and CurrentFrameEntries stay the same while their contents
            // change at every frame end. Copying must happen before current is cleared, or the
            // finished frame is lost.
            this.previousFrameEntries.Clear();
            this.previousFrameEntries.AddRange(this.currentFrameEntries);
            this.currentFrameEntries.Clear();

            // FPS is the frame count once more than one second of game time has built up.
            // Subtracting one second instead of zeroing keeps the remainder; e.g. 61 frames of
            // 16.4 ms reach 1000.4 ms, giving 61 with 0.4 ms carried over.
            this.counterFrames += 1;
            this.counterElapsed += gameTime.ElapsedGameTime;
            if (this.counterElapsed > TimeSpan.FromSeconds(1))
            {
                this.currentFPS = this.counterFrames;
                this.counterFrames = 0;
                this.counterElapsed -= TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// Registers the alpha blend swap to the performance counter.
        /// </summary>
        public void RegisterAlphaBlendSwap(GraphicsPerfAlphaBlendSwap alphaBlendSwap)
        {
            // Entries keep their call order. Each struct is boxed into the list as a copy.
            this.currentFrameEntries.Add(alphaBlendSwap);
        }

        /// <summary>
        /// Registers the depth state swap to the performance counter.
        /// </summary>
        public void RegisterDepthStateSwap(GraphicsPerfDepthBufferStateSwap depthBufferSwap)
        {
            this.currentFrameEntries.Add(depthBufferSwap);
        }

        /// <summary>
        /// Registers the render target swap to the performance counter.
        /// </summary>
        public void RegisterRenderTargetSwap(GraphicsPerfRenderTargetSwap renderTargetSwap)
        {
            this.currentFrameEntries.Add(renderTargetSwap);
        }

        /// <summary>
        /// Registers the render-to-target-time draw commands to the performance counter.
        /// </summary>
        public void RegisterRenderToTargetDrawCommands(GraphicsPerfRenderToTargetDrawCommands renderDrawCommands)
        {
            this.currentFrameEntries.Add(renderDrawCommands);
        }

        /// <summary>
        /// Registers the texture swap to the performance counter.
        /// </summary>
        public void RegisterTextureSwap(GraphicsPerfTextureSwap textureSwap)
        {
            this.currentFrameEntries.Add(textureSwap);
        }

        /// <summary>
        /// Registers the shader swap to the performance counter.
        /// </summary>
        public void RegisterShaderSwap(GraphicsPerfShaderSwap shaderSwap)
        {
            this.currentFrameEntries.Add(shaderSwap);
        }

        /// <summary>
        /// Gets the previous frame entries.
        /// </summary>
        public List<IGraphicsPerfEntry> PreviousFrameEntries()
        {
            // Returns the live list. It is cleared and refilled at every StopRenderFrame, so
            // callers must copy it to hold on to a frame.
            return this.previousFrameEntries;
        }

        /// <summary>
        /// Gets the current frame entries.
        /// </summary>
        public List<IGraphicsPerfEntry> CurrentFrameEntries()
        {
            return this.currentFrameEntries;
        }

        /// <summary>
        /// Prints the previous and current frame.
        /// </summary>
        public string PrintFrames()
        {
            StringBuilder builder = new StringBuilder();

            // When called after StopRenderFrame, the current section is empty and the previous
            // section shows the frame just finished.
            builder.AppendLine("CURRENT FPS: " + this.currentFPS.ToString());

            builder.AppendLine("Previous Frame Graphics");
            for (int i = 0; i < this.previousFrameEntries.Count; i++)
            {
                builder.AppendLine(this.previousFrameEntries[i].PrintString());
            }

            builder.AppendLine("Current Frame Graphics");
            for (int i = 0; i < this.currentFrameEntries.Count; i++)
            {
                builder.AppendLine(this.currentFrameEntries[i].PrintString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets the current FPS of the game.
        /// </summary>
        public float CurrentFPS()
        {
            return this.currentFPS;
        }
    }
}

using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Cameras;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Holds render targets, the cameras drawing to them, and the draw commands queued for each.
    /// </summary>
    public interface IGraphicsSystem : ISystem
    {
        /// <summary>
        /// Returns the ID that is used as a key in the dictionaries below.
        /// </summary>
        int RegisterRenderTarget(RenderTarget2D renderTarget);

        /// <summary>
        /// Releases the ID returned by RegisterRenderTarget.
        /// </summary>
        void UnregisterRenderTarget(int renderTargetId);

        /// <summary>
        /// Adds a dummy render target to be placeholders for any externally composited screens we expect
        /// to draw directly into the frame buffer.
        /// </summary>
        /// <returns>
        /// The packed ID of the created render target.
        /// </returns>
        int RegisterDummyRenderTarget();

        /// <summary>
        /// Keyed by render target ID.
        /// </summary>
        Dictionary<int, List<DrawCommandBase>> AllDrawCommands { get; }
        Dictionary<int, CameraBase> RenderTargetToCameras { get; }
        /// <summary>
        /// The graphics device used for drawing.
        /// </summary>
        GraphicsDevice Graphics { get; }

        /// <summary>
        /// Pool used to reuse draw command objects.
        /// </summary>
        DrawCommandPool GetDrawCommandPool();

        /// <summary>
        /// Queues a draw command.
        /// </summary>
        void AddDrawCommand(DrawCommandBase Command);
    }
}

/*
 * Declares per-frame graphics counters, with a render frame started and stopped by its own pair of
 * members. The Register members take one record per texture, blend, depth, render-target or shader
 * swap, or draw-command batch. The current and previous frames come back as lists of
 * IGraphicsPerfEntry, each printable through PrintString, beside the current FPS.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace CaldaTra.Performance
{
    public interface IGraphicsPerfEntry
    {
        string PrintString();
    }

    public interface IGraphicsPerfSystem : ISystem
    {
        void StartRenderFrame();
        void StopRenderFrame(GameTime gameTime);

        void RegisterTextureSwap(GraphicsPerfTextureSwap textureSwap);
        void RegisterAlphaBlendSwap(GraphicsPerfAlphaBlendSwap alphaBlendSwap);
        void RegisterDepthStateSwap(GraphicsPerfDepthBufferStateSwap depthBufferSwap);
        void RegisterRenderTargetSwap(GraphicsPerfRenderTargetSwap renderTargetSwap);
        void RegisterShaderSwap(GraphicsPerfShaderSwap shaderSwap);
        void RegisterRenderToTargetDrawCommands(GraphicsPerfRenderToTargetDrawCommands renderDrawCommands);

        List<IGraphicsPerfEntry> PreviousFrameEntries();
        List<IGraphicsPerfEntry> CurrentFrameEntries();

        float CurrentFPS();

        string PrintFrames();
    }
}

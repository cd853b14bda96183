/*
 * Runs a loaded game's engine inside the editor. Update advances it on a fixed time step, one
 * frame at a time, or with zero time when paused. CalculateDrawCommands then copies the loaded
 * engine's draw commands and cameras into the editor's SGraphics renderer. The two methods share
 * GameTimeToUseFromUpdate, which Update sets and drawing uses, and
 * UpdateLoopTriggeredSoRecalcRender, which each update path sets and drawing clears. SetGameMode
 * switches three services of the loaded game off for editing and on for play.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PocketGameDeveloper.src
{
    public class LoadedGameEngineRenderStateManager
    {
        /// <summary>
        /// Starts as EditMode, the enum's default, which is why the constructor forces SetGameMode
        /// to apply the service switches even when the initial mode matches.
        /// </summary>
        public GameMode CurrentGameMode { get; private set; }
        public bool EnableFrameByFrame { get; set; } = false;
        public bool EmptyUpdate { get; set; } = false;
        public bool AdvanceNextFrame { get; set; } = false;
        /// <summary>
        /// Editor render target that the loaded game's target 0 is drawn into. It is read only when
        /// target 0 is first mapped, so changing it after the first CalculateDrawCommands has no
        /// effect.
        /// </summary>
        public int RenderTargetId { get; set; } = 0;
        public bool UseEditorCamera { get; set; } = false;

        public TimeSpan TargetTimePerFrame { get; set; }
        /// <summary>
        /// Real time collected since the last fixed step; the remainder left after each step
        /// carries into the next call.
        /// </summary>
        public TimeSpan CurrentElapsedTime { get; private set; }
        /// <summary>
        /// A single GameTime object whose totals are changed in place on each fixed step and handed
        /// out as GameTimeToUseFromUpdate.
        /// </summary>
        public GameTime TotalGameTime { get; private set; }
        public GameTime GameTimeToUseFromUpdate { get; private set; }
        public int SkippedSubUpdateCallsDueToShortTimeStep { get; private set; }

        public bool UpdateLoopTriggeredSoRecalcRender { get; private set; } =  true;

        private GameTime emptyGameTime;

        private ISystemProvider systemProvider;
        private ISystemProvider loadedGame;
        private EngineInstance editorEngine;
        private EngineInstance engine;
        private ILogSystem log;

        private TimeSpan totalAdvancedFrameElapsedTime;

        /// <summary>
        /// Maps loaded-engine render target ids to editor render target ids. Entries are added here
        /// and never removed.
        /// </summary>
        private Dictionary<int, int> renderTargetIdInternalMapping = new Dictionary<int, int>();
        public bool RenderDebugFPS { get; set; } = false;

        /// <summary>
        /// Editor frame number last drawn, so CalculateDrawCommands does its work at most once per
        /// editor frame.
        /// </summary>
        private ulong lastRenderedFrame;
        private int counterFrames = 0;
        private int currentFPS = 0;
        private TimeSpan counterElapsed;

        public LoadedGameEngineRenderStateManager(ISystemProvider systemProvider, ISystemProvider loadedGame, GameMode initialMode)
        {
            this.systemProvider = systemProvider;
            this.loadedGame = loadedGame;

            editorEngine = systemProvider.GetSystem<IEngineSystem>().Engine;
            engine = loadedGame.GetSystem<IEngineSystem>().Engine;
            log = systemProvider.GetSystem<ILogSystem>();

            TargetTimePerFrame = TimeSpan.FromSeconds(1d / 60d);
            CurrentElapsedTime = TimeSpan.FromSeconds(0);
            TotalGameTime = new GameTime(totalGameTime: default(TimeSpan), elapsedGameTime: default(TimeSpan));
            GameTimeToUseFromUpdate = new GameTime(totalGameTime: default(TimeSpan), elapsedGameTime: default(TimeSpan));
            emptyGameTime = new GameTime(totalGameTime: default(TimeSpan), elapsedGameTime: default(TimeSpan));
            counterElapsed = TimeSpan.Zero;

            SetGameMode(initialMode, true);
        }

        public void SetGameMode(GameMode mode, bool forceRecalc = false)
        {
            if(CurrentGameMode == mode && !forceRecalc)
            {
                return;
            }
            CurrentGameMode = mode;

            if (CurrentGameMode == GameMode.EditMode)
            {
                // If we are in edit mode these are services created by deault things such as Gameplay GUI
                // we dont want to be invoked
                var serviceManagerSystem = loadedGame.GetSystem<IServiceManagerSystem>();
                serviceManagerSystem.DisableService(700); // HUD
                serviceManagerSystem.DisableService(500); // Overlay
                serviceManagerSystem.DisableService(800); // USERTYPED
            }
            else if (CurrentGameMode == GameMode.PlayMode)
            {
                // If we are in play mode these are services created by deault things such as Gameplay GUI
                // we do want to be invoked
                var serviceManagerSystem = loadedGame.GetSystem<IServiceManagerSystem>();
                serviceManagerSystem.EnableService(700); // HUD
                serviceManagerSystem.EnableService(500); // Overlay
                serviceManagerSystem.EnableService(800); // USERTYPED
            }
            else
            {
                // Only the two GameMode values are handled; any other value throws after
                // CurrentGameMode has already been set.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Runs only the pre-update step. Like Update and CalculateDrawCommands, it looks the
        /// engine up again while it is null and does nothing if it is still missing.
        /// </summary>
        public void DoJustPreUpate(GameTime gameTime)
        {
            if (engine == null)
            {
                engine = loadedGame.GetSystem<IEngineSystem>().Engine;
                if (engine == null)
                    return;
            }

            engine.PreUpdate(gameTime);
        }

        public void Update(GameTime gameTime)
        {
            if (engine == null)
            {
                engine = loadedGame.GetSystem<IEngineSystem>().Engine;
                if (engine == null)
                    return;
            }

            // Exactly zero elapsed time, or EmptyUpdate being set, takes precedence over
            // frame-by-frame and fixed stepping. The engine then gets a full cycle with zero time,
            // and the accumulator is left untouched.
            if (gameTime.ElapsedGameTime.TotalMilliseconds.Equals(0) || EmptyUpdate) // This gets invoked when the game is paused
            {
                GameTimeToUseFromUpdate = emptyGameTime;

                // We dont need to do calc animations, update physics, etc. if the app is doing nothing. However,
                // we want to still run the engine cycle to keep the input system and editor windows all functioning
                // as expected (overlay window rendering, etc.)
                engine.PreUpdate(emptyGameTime);
                engine.Update(emptyGameTime);

                // Force render recalcs after input events are processed
                UpdateLoopTriggeredSoRecalcRender = true;

                return;
            }
            if (engine != null)
            {
                // In frame-by-frame mode real elapsed time is ignored and never accumulated. A
                // step of TargetTimePerFrame runs only when AdvanceNextFrame is set, and clearing
                // the flag makes each request give exactly one step. Example: three requests at
                // 1/60 s leave the frame clock at 0.05 s.
                if (EnableFrameByFrame)
                {
                    if (AdvanceNextFrame)
                    {
                        // 1/60
                        var elapsed = TargetTimePerFrame;

                        totalAdvancedFrameElapsedTime = totalAdvancedFrameElapsedTime + elapsed;

                        GameTime time = new GameTime(totalAdvancedFrameElapsedTime, elapsed);
                        engine.PreUpdate(time);
                        engine.Update(time);

                        // Force render recalcs after input events are processed
                        UpdateLoopTriggeredSoRecalcRender = true;

                        GameTimeToUseFromUpdate = time;
                        AdvanceNextFrame = false;
                    }
                    return;
                }

                var elapsedGameTime = gameTime.ElapsedGameTime;
                CurrentElapsedTime += elapsedGameTime;

                // At most one step runs per call. Example at 1/60 s (about 16.67 ms) with 10 ms
                // ticks: the first call totals 10 ms and skips, and the second totals 20 ms, steps
                // once and keeps about 3.33 ms. A single 40 ms tick steps once and keeps about
                // 23.33 ms for the next call.
                if (CurrentElapsedTime >= this.TargetTimePerFrame)
                {
                    CurrentElapsedTime = CurrentElapsedTime - TargetTimePerFrame;

                    TotalGameTime.TotalGameTime = TotalGameTime.TotalGameTime + TargetTimePerFrame;
                    TotalGameTime.ElapsedGameTime = TargetTimePerFrame;

                    GameTimeToUseFromUpdate = TotalGameTime;
                    SkippedSubUpdateCallsDueToShortTimeStep = 0;

                    engine.PreUpdate(GameTimeToUseFromUpdate);
                    engine.Update(GameTimeToUseFromUpdate);

                    // Force render recalcs after input events are processed
                    UpdateLoopTriggeredSoRecalcRender = true;
                }
                else
                {
                    SkippedSubUpdateCallsDueToShortTimeStep++;
                    // Drawing after a skipped tick therefore sees zero elapsed time. Because this
                    // object can be TotalGameTime itself, that object's ElapsedGameTime is zeroed
                    // too, until the next step sets it back.
                    GameTimeToUseFromUpdate.ElapsedGameTime = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Counts rendered frames against real time. Once more than one second has built up, the
        /// count becomes currentFPS and one second is subtracted, keeping the remainder for the
        /// next window.
        /// </summary>
        public void IncrementFrameCounter(GameTime gameTime, GameTime loadedGameTime, bool incrementCounter)
        {
            if (incrementCounter)
            {
                counterFrames++;
            }

            counterElapsed += gameTime.ElapsedGameTime;

            if (counterElapsed > TimeSpan.FromSeconds(1))
            {
                currentFPS = counterFrames;
                counterFrames = 0;
                counterElapsed -= TimeSpan.FromSeconds(1);
            }
        }

        public void CalculateDrawCommands(GameTime gameTime)
        {
            if(lastRenderedFrame == editorEngine.CurrentFrameCounter)
            {
                return;
            }
            lastRenderedFrame = editorEngine.CurrentFrameCounter;

            if (engine == null)
            {
                engine = loadedGame.GetSystem<IEngineSystem>().Engine;
                if (engine == null)
                    return;
            }

            GameTime time = GameTimeToUseFromUpdate;
            // Draws with the time left by the last Update, so a tick that ran no step draws with
            // zero elapsed time.
            engine.CalculateDrawCommands(time);
            UpdateLoopTriggeredSoRecalcRender = false;

            IncrementFrameCounter(gameTime, time, true);

            // Fill the SGraphics renderer with the full list of draw commands from the engine's render target system
            var renderSystem = engine.GetSystem<IGraphicsSystem>();
            var commands = renderSystem.AllDrawCommands;

            var ids = commands.Keys.ToList();
            ids.Sort();

            var realGraphics = systemProvider.GetSystem<IGraphicsSystem>() as SGraphics;
            // Target 0 maps to RenderTargetId. Every other id gets a dummy editor target
            // registered the first time it is seen, and reuses it on later frames.
            if (!renderTargetIdInternalMapping.ContainsKey(0))
            {
                renderTargetIdInternalMapping[0] = RenderTargetId;
            }

            foreach(int id in ids)
            {
                if (id != 0 && !renderTargetIdInternalMapping.ContainsKey(id))
                {
                    renderTargetIdInternalMapping[id] = realGraphics.RegisterDummyRenderTarget();
                }
            }

            // Without the editor camera, every extra target borrows the camera of the editor
            // target mapped from 0. This runs before the camera copy at the end, which overwrites
            // it for ids the loaded engine has a camera for.
            if (!UseEditorCamera)
            {
                var cameraToUse = realGraphics.RenderTargetToCameras[renderTargetIdInternalMapping[0]];
                foreach (int id in ids)
                {
                    if (id != 0)
                    {
                        realGraphics.RenderTargetToCameras[renderTargetIdInternalMapping[id]] = cameraToUse;
                    }
                }
            }
           

            foreach (int id in ids)
            {
                var idCommands = commands[id];
                var mappedId = renderTargetIdInternalMapping[id];
                foreach (var command in idCommands)
                {
                    // A command that draws another render target carries a loaded-engine id. It is
                    // rewritten in place to the editor id, and a dummy target is registered first
                    // if that id has not appeared yet.
                    if(command is DrawCommandOtherRenderTarget)
                    {
                        var changedOtherRenderTarget = (DrawCommandOtherRenderTarget)command;
                        var renderTargetToDraw = changedOtherRenderTarget.RenderTargetToDraw;
                        if (!renderTargetIdInternalMapping.ContainsKey(renderTargetToDraw))
                        {
                            renderTargetIdInternalMapping[renderTargetToDraw] = realGraphics.RegisterDummyRenderTarget();
                        }
                        changedOtherRenderTarget.RenderTargetToDraw = renderTargetIdInternalMapping[renderTargetToDraw];
                    }
                    realGraphics.AddDrawCommand(command, mappedId);
                }
            }

            /** Move the render targets to the editor world **/
            var localToEditorRenderTargetMapping = engine.GetSystem<IGraphicsSystem>().RenderTargetToCameras;

            // Each camera the loaded engine assigns to a target is set on the mapped editor
            // target; the cast requires every one of them to be a Camera2D.
            var idsCameraChange = localToEditorRenderTargetMapping.Keys.ToList();
            foreach (int id in idsCameraChange)
            {
                var camera = (Camera2D)localToEditorRenderTargetMapping[id];
                realGraphics.RenderTargetToCameras[renderTargetIdInternalMapping[id]] = localToEditorRenderTargetMapping[id];
            }

            if (RenderDebugFPS)
            {
                // Queues the FPS value kept by IncrementFrameCounter as screen text.
                realGraphics.ScreenTextRenderer.QueueTextDrawCommand("FPS " + currentFPS.ToString(),
                Vector2.Zero,
                new Vector2(0.4f, 0.05f),
                new Vector2(1f, 0.21f));
            }
        }

        public enum GameMode
        {
            EditMode,
            PlayMode
        }
    }
}

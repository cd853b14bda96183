/*
 * Runs a loaded game inside the editor. The game's render target fills the screen as an image, a
 * small button with a pause icon leaves play mode, and each frame the render state manager is
 * updated and asked for draw commands. A stack used as a counter gates that work: it holds one
 * entry from construction until the screen is transitioned to, and gets a new entry when play mode
 * is left or when updating or drawing throws. Leaving normally tells each game-state handler in
 * the active scene that the level ended and returns the source intent as Success. A crash returns
 * it as Fail with a GameCrashedInfo. Play also ends when a lifecycle-reporting component in the
 * scene raises OnGameEnded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

using CaldaTra.Graphics;
using CaldaTra.Performance;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.PlayScreen
{
    public class PlayGameScreen : UIControl
    {
        const bool CRASH_HANDLING_ENABLED = true;

        PlayGameModel model;
        LoadedGameEngineRenderStateManager renderStateManager;

        //so we can feed input back into the main rt
        Dictionary<int, int> renderTargetIdInternalMapping;

        IAssetCacheSystem assetCache;

        List<IGameLifecycleReporting> allGameLifecycleReporters;
        bool advanceDraw;
        TransitionIntent sourceIntent;

        /// <summary>
        /// Update and drawing run only while this is empty. The pushed values are never read; only
        /// the count matters. Example: construction pushes to 1, arrival pops to 0 and the game
        /// runs, and LeavePlayMode or a crash pushes back to 1, which stops it.
        /// </summary>
        ConcurrentStack<bool> updatePauseMonitor;

        ILogSystem Log => systemProvider.GetSystem<ILogSystem>();

        public PlayGameScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            updatePauseMonitor = new ConcurrentStack<bool>();
            // Starts paused so nothing runs before TransitionedToWithIntent has stored
            // sourceIntent, which the exit and crash paths write to.
            updatePauseMonitor.Push(true);
        }

        /// <summary>
        /// Builds the widgets and subscribes to lifecycle reporters in the loaded game's active
        /// scene, so that scene must already be loaded when the screen is constructed.
        /// </summary>
        public PlayGameScreen(
            PlayGameModel model, LoadedGameEngineRenderStateManager renderStateManager,
            ISystemProvider systemProvider) : this(systemProvider)
        {
            this.model = model;
            this.renderStateManager = renderStateManager;

            allGameLifecycleReporters = new List<IGameLifecycleReporting>();

            renderTargetIdInternalMapping = new Dictionary<int, int>();

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            var fileSystem = systemProvider.GetSystem<IFilePathSystem>();

            ImagePanel image = new ImagePanel(model.EngineRenderTarget, systemProvider);
            // The render target has the screen's pixel size and the game reads touches in screen
            // pixels, so it fills the screen pixel for pixel and a touch lands where it is drawn.
            image.ImageFillOptions = AspectRatioFillOptions.Stretch;
            AddChild(image);

            Button backButton = new Button(systemProvider);
            backButton.Width = 0.1f;
            backButton.Height = 0.1f;
            backButton.UIStyleVariant = 0;
            backButton.ButtonClicked += BackButton_ButtonClicked;
            AddChild(backButton);

            ObjectHandle<SpriteImage> playIcon = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_pauseButton");
            SpriteImagePanel backIcon = new SpriteImagePanel(playIcon, systemProvider);
            // The 0.05 offsets plus the 0.9 sizes leave an equal 0.05 margin on each side, which
            // centres the icon in the button.
            backIcon.Width = 0.9f;
            backIcon.X = 0.05f;
            backIcon.Height = 0.9f;
            backIcon.Y = 0.05f;
            backButton.AddChild(backIcon);

            var engineSystem = model.LoadedGameEngine.GetSystem<IEngineSystem>();
            EngineInstance engineToDraw = engineSystem.Engine;
            SceneManager sm = engineToDraw.SceneManager;
            Scene loadedEngineScene = sm.ActiveScene.Ref;

            //Go find every component that is IGameLifecycleReporting so we can clean it up if it fails to do so
            var allReportingSerializables = loadedEngineScene.FindComponentsOfBaseType(typeof(IGameLifecycleReporting));

            // Only components whose BaseRef implements the interface are kept. Each one is stored
            // so its handler can be removed later.
            foreach(var serializable in allReportingSerializables)
            {
                IGameLifecycleReporting reporter = serializable.BaseRef as IGameLifecycleReporting;

                if(reporter != null)
                {
                    allGameLifecycleReporters.Add(reporter);

                    reporter.OnGameEnded += Lifecycle_OnGameEnded;
                }
            }
        }

        /// <summary>
        /// Removing the handler from every reporter before leaving means a second reporter ending
        /// the game afterwards does not call LeavePlayMode again. The graphics perf frame report is
        /// written to the critical log first.
        /// </summary>
        private void Lifecycle_OnGameEnded(object sender, EventArgs e)
        {
            //unhook from each one
            foreach(var reporter in allGameLifecycleReporters)
            {
                reporter.OnGameEnded -= Lifecycle_OnGameEnded;
            }

            IGraphicsPerfSystem system = systemProvider.GetSystem<IGraphicsPerfSystem>();

            Log.LogCritical("STUFF AND THINGS");
            string framesDrawn = system.PrintFrames();
            Log.LogCritical(framesDrawn);

            allGameLifecycleReporters.Clear();

            LeavePlayMode();
        }

        private void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            LeavePlayMode();
        }

        /// <summary>
        /// Stores the intent that the exit and crash paths later fill in and send back. It then
        /// pops the entry pushed in the constructor so Update and drawing begin. TryPop on an empty
        /// stack just returns false.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);

            this.sourceIntent = intent;

            bool throwaway;
            updatePauseMonitor.TryPop(out throwaway);
        }

        /// <summary>
        /// Relies on sourceIntent having been stored by TransitionedToWithIntent.
        /// </summary>
        private void LeavePlayMode()
        {
            Log.LogCritical("LEAVING PLAY MODE!");

            IGraphicsPerfSystem graphicsPerfSystem = systemProvider.GetSystem<IGraphicsPerfSystem>();
            Log.LogCritical("STUFF AND THINGS");
            string framesDrawn = graphicsPerfSystem.PrintFrames();
            Log.LogCritical(framesDrawn);

            // Pushed before the level-end calls, so no further update or draw runs while play mode
            // is being left.
            updatePauseMonitor.Push(true);

            IEngineSystem system = model.LoadedGameEngine.GetSystem<IEngineSystem>();
            EngineInstance engineToDraw = system.Engine;
            SceneManager sm = engineToDraw.SceneManager;

            // Every IGameStateMessageHandler in the active scene gets LevelEnd. Handles whose
            // BaseRef does not implement it are skipped.
            var gameStateMessageReceivers = sm.ActiveScene.Ref.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));

            for (int i = 0; i < gameStateMessageReceivers.Count; ++i)
            {
                ObjectHandle serializable = gameStateMessageReceivers[i];

                IGameStateMessageHandler receiver = serializable.BaseRef as IGameStateMessageHandler;

                if (receiver != null)
                {
                    receiver.LevelEnd();
                }
            }

            sourceIntent.IntentResult = TransitionIntentResult.Success;

            // Transitions back with the same intent object that arrived, now marked Success.
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        public override void HandleInput(
            IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion,
            ref Dictionary<int, bool> directlyOverFound)
        {
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            // Enter advances a frame only when the model enables frame-by-frame. The flag is set
            // on the render state manager for it to act on.
            if (model.EnableFrameByFrame && input.RawKeyboard.Pressed(Keys.Enter))
            {
                advanceDraw = true;
                renderStateManager.AdvanceNextFrame = true;
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // Nothing runs while paused, including after a crash transition, because a failed
            // Update pushes onto the monitor.
            if(updatePauseMonitor.Count == 0)
            {
                try
                {
                    // The frame-by-frame setting is copied on every update so the manager follows
                    // the model.
                    renderStateManager.EnableFrameByFrame = model.EnableFrameByFrame;
                    renderStateManager.EmptyUpdate = false;
                    renderStateManager.Update(time);
                }
                catch (Exception ex)
                {
                    // Read by the draw path so no draw is attempted for a game whose update has
                    // thrown. It is never reset on this screen instance.
                    crashHappenedInUpdate = true;
                    updatePauseMonitor.Push(true);

                    systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(ex);

                    sourceIntent.IntentResult = TransitionIntentResult.Fail;
                    // The crash info carries the loaded game's system provider and the exception,
                    // tagged Play_Update rather than Play_Draw.
                    sourceIntent.ResultValue = new GameCrashedInfo(model.LoadedGameEngine, ex, GameCrashedInfo.CrashableGameState.Play_Update);

                    ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
                }
            }
        }

        bool crashHappenedInUpdate;

        protected override void HandleCalculateTextureRenderQuads(
            Matrix world, GameTime gameTime, bool forceRecalculation,
            ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            // Game draw commands are produced only while running, with an engine present and no
            // update crash recorded.
            if (updatePauseMonitor.Count == 0)
            {
                IEngineSystem system = model.LoadedGameEngine.GetSystem<IEngineSystem>();

                EngineInstance engineToDraw;

                if ((engineToDraw = system.Engine) != null && !crashHappenedInUpdate)
                {
                    try
                    {
                        renderStateManager.RenderTargetId = model.EngineRenderTargetId;
                        renderStateManager.EnableFrameByFrame = model.EnableFrameByFrame;
                        // These settings are reassigned every frame, with the editor camera turned
                        // off for play.
                        renderStateManager.UseEditorCamera = false;
                        renderStateManager.CalculateDrawCommands(gameTime);
                    }
                    catch (Exception ex)
                    {
                        systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(ex);

                        sourceIntent.IntentResult = TransitionIntentResult.Fail;
                        sourceIntent.ResultValue = new GameCrashedInfo(model.LoadedGameEngine, ex, GameCrashedInfo.CrashableGameState.Play_Draw);
                        // Unlike the update path, this does not set crashHappenedInUpdate. The
                        // pushed entry alone stops later draws.
                        updatePauseMonitor.Push(true);

                        ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
                    }
                }
            }

            // This always runs, so the image panel and back button are still drawn while the game
            // is paused or after a crash.
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }
    }
}

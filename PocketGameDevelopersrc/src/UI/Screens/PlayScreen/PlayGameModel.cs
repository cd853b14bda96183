/*
 * Bundles what the play screen needs to run a loaded game: the engine render target handle and its
 * id, the loaded game's own system provider, the level editor view model and screen, and whether
 * frame-by-frame stepping is on. Every value is set once in the constructor, since the setters are
 * private.
 */
using PocketGameDeveloper.src.UI.Screens.LevelEditor;

using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.PlayScreen
{
    public class PlayGameModel
    {
        ISystemProvider systemProvider;

        public ObjectHandle<STexture> EngineRenderTarget { get; private set; }
        public int EngineRenderTargetId { get; private set; }
        /// <summary>
        /// A separate ISystemProvider from systemProvider. PlayGameScreen reads the engine system
        /// from this one.
        /// </summary>
        public ISystemProvider LoadedGameEngine { get; private set; }
        public LevelEditorVM LevelEditor { get; private set; }
        public LevelEditorScreen LevelEditorScreen { get; private set; }
        public bool EnableFrameByFrame { get; private set; }

        public PlayGameModel(
            ObjectHandle<STexture> engineRenderTarget, int engineRenderTargetId, 
            ISystemProvider loadedGameEngine, 
            LevelEditorVM levelEditor, LevelEditorScreen levelEditorScreen,
            bool enableFrameByFrame,
            ISystemProvider systemProvider)
        {
            EngineRenderTarget = engineRenderTarget;

            EngineRenderTargetId = engineRenderTargetId;

            LoadedGameEngine = loadedGameEngine;
            LevelEditor = levelEditor;
            this.systemProvider = systemProvider;
            LevelEditorScreen = levelEditorScreen;
            EnableFrameByFrame = enableFrameByFrame;
        }
    }
}

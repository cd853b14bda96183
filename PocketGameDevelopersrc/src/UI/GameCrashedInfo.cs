/*
 * Records a game crash: the exception, the game's system provider and which of four states it was
 * in.
 */
using CaldaTra.Engine.Systems;
using System;

namespace PocketGameDeveloper.src.UI
{
    public class GameCrashedInfo
    {
        /// <summary>
        /// Covers only update and draw in editor and play mode; other crash points need a new
        /// value.
        /// </summary>
        public enum CrashableGameState
        {
            Editor_Update,
            Editor_Draw,
            Play_Update,
            Play_Draw
        }

        public Exception ResultingException { get; set; }
        public ISystemProvider LoadedGame { get; set; }
        public CrashableGameState StateGameWasIn { get; set; }

        public GameCrashedInfo(ISystemProvider loadedGame, Exception ex, CrashableGameState gameState)
        {
            LoadedGame = loadedGame;
            ResultingException = ex;
            StateGameWasIn = gameState;
        }
    }
}


namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Reads and writes metadata for the loaded game.
    /// </summary>
    public interface IGameMetadataSystem : ISystem
    {
        /// <summary>
        /// The StrayPixel version that produced the currently running RootGameData. Tends to match the
        /// constant value produced.
        /// </summary>
        int RootQuavaVanVersionNumber { get; }

        /// <summary>
        /// Unique game identifier that stays the same when the game is copied or moved locations, but which
        /// is different when a new game is created (potentially from a copy). Should not be changeable
        /// from editor tools.
        /// </summary>
        string UniqueGameId { get; }

        /// <summary>
        /// Asks this metadata system to identify the properties that it needs to load and parse for the
        /// target game (based on the system provider it is provided).
        ///
        /// Generally implementations should not store game metadata in their own object state, only
        /// procedure local state (unless extremely useful; can move tools to provide metadata to
        /// normal game parts later if ever necessary).
        /// </summary>
        /// <param name="gameDataTool"></param>
        void SetLoadedGame(string gamePath);

        /// <summary>
        /// Updates all values in the metadata file to be the current values that would be produced for the
        /// currently executing root game object. This is currently useful for exporting games ignoring
        /// whatever version number they had at the time.
        ///
        /// Generally doing so is a bad idea, and should only be done when exporting content, when it is
        /// known that the game data has been successfully migrated to the newest version though.
        /// </summary>
        void UpdateGameVersionToCurrent();


        /// <summary>
        /// Returns false when the key is missing.
        /// </summary>
        bool TryGetMetadataValue(string key, out string val);
        /// <summary>
        /// Returns false when the key is missing or its value does not parse as a ulong.
        /// </summary>
        bool TryGetMetadataUlong(string key, out ulong val);


        /// <summary>
        /// Stores a metadata value under a key.
        /// </summary>
        void SetMetadataValue(string key, string val);
    }
}

namespace PocketGameDeveloper.src.Cloud
{
    /// <summary>
    /// Server-side description of one game, holding its numeric id and where its data lives.
    /// </summary>
    public class CloudGameMetadata
    {
        /// <summary>
        /// A unique id for this game on the server; convert to hex to use as a folder.
        /// </summary>
        public ulong GameId { get; set; }
        /// <summary>
        /// The display name of this game to show to the player.
        /// </summary>
        public string GameName { get; set; }
        /// <summary>
        /// The description of this game shown to the player.
        /// </summary>
        public string GameDescription { get; set; }
        /// <summary>
        /// A folder URL to the bucket where this game's data is stored.
        /// </summary>
        public string StorageURL { get; set; }

        /// <summary>
        /// Values are stored as given; nothing here checks for null or empty strings or a zero id.
        /// </summary>
        public CloudGameMetadata(ulong gameId, string gameName, string gameDescription, string storageURL)
        {
            GameId = gameId;
            GameName = gameName;
            GameDescription = gameDescription;
            StorageURL = storageURL;
        }
    }
}

using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.Cloud
{
    /// <summary>
    /// Game listing entry as stored in the cloud, with every field kept as a string.
    /// </summary>
    public class CloudGameMetadataModel
    {
        /// <summary>
        /// Unique game ID (hex id of a long)
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// The user that owns this game.
        /// </summary>
        public string User { get; set; }
        /// <summary>
        /// Filepath to the entry zip the game uses for startup.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// A timestamp of the last time the game had been modified.
        /// </summary>
        public string LastModifiedMillis { get; set; }
        /// <summary>
        /// Game's release version.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// The name of this game.
        /// </summary>
        public string GameName { get; set; }

        public CloudGameMetadataModel(string id, string user, string filepath, string lastModifiedMillis, string version)
        {
            ID = id;
            User = user;
            FilePath = filepath;
            LastModifiedMillis = lastModifiedMillis;
            Version = version;
            // GameName is always set to this placeholder, whatever the server holds.
            GameName = "NO NAMES YET FOO";
        }

        /// <summary>
        /// GameName is left out, so a round trip through ConstructFromSerializedDictionary resets
        /// it to the placeholder.
        /// </summary>
        public Dictionary<string, object> ToSerializableDictionary()
        {
            Dictionary<string, object> resultingDictionary = new Dictionary<string, object>();

            resultingDictionary["ID"] = ID;
            resultingDictionary["User"] = User;
            resultingDictionary["FilePath"] = FilePath;
            resultingDictionary["LastModifiedMillis"] = LastModifiedMillis;
            resultingDictionary["Version"] = Version;

            return resultingDictionary;
        }

        /// <summary>
        /// Each of the five keys must be present and hold a string or null; a missing key throws
        /// KeyNotFoundException and another type throws InvalidCastException.
        /// </summary>
        public static CloudGameMetadataModel ConstructFromSerializedDictionary(Dictionary<string, object> src)
        {
            return new CloudGameMetadataModel((string)src["ID"], (string)src["User"], (string)src["FilePath"], (string)src["LastModifiedMillis"], (string)src["Version"]);
        }

    }
}

/*
 * Keeps a per-game string-to-string metadata dictionary that is stored as JSON in the loaded
 * game's directory, using the file system accessor taken from the system provider. Initialize or
 * PostInitialize must supply the provider before SetLoadedGame is called. Until SetLoadedGame
 * runs, lookups fail or return defaults and writes are ignored. Loading parses the existing file,
 * or creates an empty file when none can be opened, or falls back to an in-memory dictionary that
 * is never written. Each accepted SetMetadataValue rewrites the whole file, and the version and
 * game id properties add defaults on top of the raw lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using CaldaTra.Platform;

namespace CaldaTra.Engine.Systems
{
    public class GameMetadataSystem : IGameMetadataSystem
    {
        /// <summary>
        /// These strings are the keys inside the JSON dictionary, so changing a value leaves
        /// entries in existing files unreachable under the new key.
        /// </summary>
        public const string MetadataNameRootQuavaVanVersionNumber = "CaldaTraVersion";
        public const string MetadataNameUniqueGameId = "UniqueGameId";
        public const string MetadataNameGameFriendlyName = "GameName";
        public const string MetadataDeveloperName = "DeveloperName";
        public const string MetadataStartingScene = "StartingScene";
        public const string MetadataUIDefaultPlatformerAndOtherScreenAssetID = "UIScreenID";
        public const string MetadataUIDefaultTowerDefenseScreenAssetId = "UIDefaultTowerDefenseScreenID";
        public const string MetadataUIDefaultRunnerScreenAssetId = "UIDefaultRunnerScreenID";
        public const string MetaDataUIThemeAssetID = "UIThemeID";
        public const string MetaDataUIGameOverAssetID = "UIGameOverID";

        public const string MetadataFileName = "GameMetadata.json";

        /// <summary>
        /// The default is returned when no version key exists, and SetLoadedGame also writes it
        /// into metadata that lacks one. GameVersionConverter treats 0 as convertible;
        /// UpdateGameVersionToCurrent writes the current value.
        /// </summary>
        public const int DefaultRootQuavaVanVersionNumber = 0;
        public const int CurrentRootQuavaVanVersionNumber = 2;

        /// <summary>
        /// LoadMetadata replaces this whole instance on every load, so references to the old
        /// dictionary are not kept.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> gameMetadata = null;
        string gamePath = System.String.Empty;
        ISystemProvider systemProvider = null;

        /// <summary>
        /// Gates every read and write; false until SetLoadedGame.
        /// </summary>
        bool gameLoaded = false;

        /// <summary>
        /// Gates only disk writes. When false, changes live in memory for the session and are lost
        /// afterwards.
        /// </summary>
        bool actuallyHasMetadata = false;

        public int RootQuavaVanVersionNumber
        {
            get
            {
                string result;
                if(!this.TryGetMetadataValue(GameMetadataSystem.MetadataNameRootQuavaVanVersionNumber, out result))
                {
                    return DefaultRootQuavaVanVersionNumber;
                }
                // int.Parse throws FormatException if the stored value is not an integer, for
                // example a hand-edited "2a".
                return int.Parse(result);
            }
            set
            {
                this.SetMetadataValue(MetadataNameRootQuavaVanVersionNumber, value.ToString());
                this.PersistMetadataChanges();
            }
        }

        public string UniqueGameId
        {
            get
            {
                string result;
                if (!TryGetMetadataValue(GameMetadataSystem.MetadataNameUniqueGameId, out result))
                {
                    // Returned both when no game is loaded and when the key is missing.
                    return Guid.Empty.ToString();
                }
                return result;
            }
            set
            {
                this.SetMetadataValue(MetadataNameUniqueGameId, value);
                this.PersistMetadataChanges();
            }
        }

        public GameMetadataSystem()
        {
            this.gameMetadata = new System.Collections.Generic.Dictionary<string, string>();
        }

        public void Initialize(ISystemProvider provider)
        {
            // Initialize and PostInitialize store the same provider, so either one is enough
            // before SetLoadedGame.
            this.systemProvider = provider;
        }

        public void PostInitialize(ISystemProvider provider)
        {
            this.systemProvider = provider;
        }

        public void SetLoadedGame(string gamePath)
        {
            this.gamePath = gamePath;
            // Must be set before LoadMetadata and the default checks below, since
            // TryGetMetadataValue and SetMetadataValue do nothing while it is false.
            this.gameLoaded = true;

            // This is set optimistically. LoadMetadata turns it off when the file can be
            // neither read nor created, or when an existing file cannot be parsed.
            this.actuallyHasMetadata = true;

            this.LoadMetadata();

            //create these if they aren't present

            string empty = System.String.Empty;
            // Defaults are added only after loading, so values already in the file are kept; each
            // added default is persisted straight away when the file is usable.
            if(!TryGetMetadataValue(MetadataNameRootQuavaVanVersionNumber, out empty))
            {
                this.SetMetadataValue(MetadataNameRootQuavaVanVersionNumber, DefaultRootQuavaVanVersionNumber.ToString());
            }

            if (!this.TryGetMetadataValue(MetadataNameUniqueGameId, out empty))
            {
                // A random id is created once and saved, so it stays the same on later loads. When
                // persistence is off, each session gets a new id.
                this.SetMetadataValue(MetadataNameUniqueGameId, Guid.NewGuid().ToString());
            }
        }

        public bool TryGetMetadataValue(string key, out string val)
        {
            if(!gameLoaded)
            {
                val = System.String.Empty;
                return false;
            }
            // Keys are compared case-sensitively, following the dictionary's default comparer.
            return gameMetadata.TryGetValue(key, out val);
        }

        public bool TryGetMetadataUlong(string key, out ulong val)
        {
            if (!gameLoaded)
            {
                val = 0;
                return false;
            }

            string typeString = System.String.Empty;
            bool found = gameMetadata.TryGetValue(key, out typeString);
            if (!found)
            {
                val = 0;
                return false;
            }
            // TryParse fails for negative, fractional or non-numeric text; for example "42" yields
            // 42, while "-1" yields false with val 0.
            return ulong.TryParse(typeString, out val);
        }

        public void SetMetadataValue(string key, string val)
        {
            if (!gameLoaded)
            {
                return;
            }

            // The indexer adds a new key or overwrites an existing one.
            gameMetadata[key] = val;

            // The whole dictionary is written again, not just this key.
            PersistMetadataChanges();
        }

        private void LoadMetadata()
        {
            string metadataFileName = GameMetadataSystem.MetadataFileName;
            string metadataPath = Path.Combine(gamePath, metadataFileName);
            IFileSystemAccessor fileAccess = systemProvider.GetSystem<IFileSystemAccessor>();
            // Tells an open failure (no file, so one is created) apart from a parse failure (the
            // file exists and is left as is).
            bool fileOpened = false;
            try
            {
                // Both the read and the write go through the Packaged drive type. A failure to
                // open the file falls through to creating an empty file.
                using (var stream = fileAccess.FileReadStream(metadataPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
                {
                    fileOpened = true;
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(System.Collections.Generic.Dictionary<string, string>));
                    object entityGraphObj = ser.ReadObject(stream);
                    // The serialized form is the one DataContractJsonSerializer uses for a
                    // Dictionary<string, string>, so the file must have been written the same way.
                    gameMetadata = entityGraphObj as System.Collections.Generic.Dictionary<string, string>;
                }
            }
            catch (System.Exception)
            {
                if (fileOpened)
                {
                    // The file exists but could not be parsed; keep it on disk untouched and
                    // work in memory for this session.
                    actuallyHasMetadata = false;
                    // Writing is switched off, so PersistMetadataChanges will not overwrite the
                    // unreadable file with these in-memory values.
                    gameMetadata = new System.Collections.Generic.Dictionary<string, string>();
                    return;
                }
                //default metadata and persist
                try
                {
                    // A file that could not be opened is replaced with an empty one.
                    gameMetadata = new System.Collections.Generic.Dictionary<string, string>();
                    // Writing an empty dictionary leaves a parseable file on disk for the next
                    // load.
                    using (var stream = fileAccess.FileWriteStream(metadataPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(System.Collections.Generic.Dictionary<string, string>));
                        ser.WriteObject(stream, gameMetadata);
                    }
                }
                catch (System.Exception)
                {
                    //pretty much the metadata thing just isn't working out on this build, continue without saving anything
                    actuallyHasMetadata = false;
                    gameMetadata = new System.Collections.Generic.Dictionary<string, string>();
                }
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("MetadataSystemContents:");
            if (this.gameLoaded)
            {
                // Entries are joined as key:value pairs separated by commas, for example
                // "GameName:Demo,CaldaTraVersion:2".
                builder.Append(System.String.Join(",", this.gameMetadata.Select(a => a.Key + ":" + a.Value)));
            }
            else
            {
                builder.AppendLine("Game wasn't loaded?!");
            }
            return builder.ToString();
        }

        private void PersistMetadataChanges()
        {
            string metadataFileName = GameMetadataSystem.MetadataFileName;
            // The only check before writing. Exceptions from the write are not caught and reach
            // the caller of SetMetadataValue or the property setter.
            if (actuallyHasMetadata)
            {
                //go through our metadata saving code
                string metadataPath = Path.Combine(gamePath, metadataFileName);
                IFileSystemAccessor fileAccess = systemProvider.GetSystem<IFileSystemAccessor>();
                using (var stream = fileAccess.FileWriteStream(metadataPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(System.Collections.Generic.Dictionary<string, string>));
                    ser.WriteObject(stream, this.gameMetadata);
                }
            }
        }

        public void UpdateGameVersionToCurrent()
        {
            // Goes through the property setter, which stores the value and writes the file.
            this.RootQuavaVanVersionNumber = CurrentRootQuavaVanVersionNumber;
        }
    }
}

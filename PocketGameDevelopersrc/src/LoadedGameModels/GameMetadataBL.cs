/*
 * Builds the display metadata for one game folder when it is constructed: the folder name, the
 * path to Icon.png and whether that file exists, plus the friendly name, developer name and
 * starting scene read through GameMetadataReader. Each value found in the metadata sets a matching
 * Has flag. At the end of the constructor, missing names are filled with defaults, so readers get
 * a value even without metadata.
 */
using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using System.IO;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    public class GameMetadataBL
    {
        private GameMetadataReader metadataReader;
        private ISystemProvider systemProvider;
        private IFileSystemAccessor fileSystem;

        public string PathToGameFolder { get; private set; }
        public string GameFolderName { get; private set; }
        public string GameFriendlyName { get; private set; }
        public string GameDeveloperName { get; set; }
        public ulong StartingSceneID { get; set; }
        public string PathToIcon { get; private set; }

        public bool HasIcon { get; private set; }
        public bool HasMetadata { get; private set; }
        public bool HasFriendlyName { get; private set; }
        public bool HasStartingScene { get; private set; }
        public bool HasDeveloperName { get; set; }

        public GameMetadataBL(string pathToGameFolder, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

            this.PathToGameFolder = pathToGameFolder;
            this.GameFolderName = fileSystem.DirectoryNameFromPathActual(PathToGameFolder);
            this.PathToIcon = Path.Combine(PathToGameFolder, "Icon.png");
            // The icon is only looked for under the fixed name Icon.png directly inside the game
            // folder.
            this.HasIcon = fileSystem.FileExists(PathToIcon, new FileDriveTypeDefinition());

            metadataReader = new GameMetadataReader(systemProvider, PathToGameFolder);
            HasMetadata = metadataReader.ActuallyHasMetadata;
            // When the reader finds no metadata, every Has flag except HasIcon stays false and
            // StartingSceneID keeps its default of 0.
            if (metadataReader.ActuallyHasMetadata)
            {
                var gameName = metadataReader.GameFriendlyName;
                if (gameName != null)
                {
                    GameFriendlyName = gameName;
                    HasFriendlyName = true;
                }
                var gameDevName = metadataReader.GameDeveloperName;
                if (gameDevName != null)
                {
                    GameDeveloperName = gameDevName;
                    HasDeveloperName = true;
                }
                var startingScene = metadataReader.StartingSceneID;
                if(startingScene != null)
                {
                    HasStartingScene = true;
                    // Convert.ToUInt64 throws if the stored value cannot be converted, and that
                    // failure escapes the whole constructor.
                    StartingSceneID = Convert.ToUInt64(startingScene);
                }
            }

            if (!HasFriendlyName)
            {
                //we'll make the friendly name the name of the folder
                GameFriendlyName = GameFolderName;
            }
            // HasDeveloperName stays false here, so callers can tell this placeholder text apart
            // from a real developer name.
            if (!HasDeveloperName)
            {
                GameDeveloperName = "Set a Developer name";
            }
        }

        public static bool IsPossibleGameDirectory(string pathToGameFolder, IFileSystemAccessor fileSystem)
        {
            return true;
        }
    }
}

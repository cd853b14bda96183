using System;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Game-wide editor tool that files the game's objects (prefabs) into named folders. Besides
    /// the user's folders there are two of the game's own, made on first use: the default folder
    /// and the folder of deleted objects, which the editor leaves out of its object lists. Each
    /// change is persisted at once.
    /// </summary>
    public class GamePrefabTool : IEditorTool
    {
        /// <summary>
        /// Both names are reserved. IsValidFolderName refuses them, so a user folder cannot carry
        /// the name of one of the game's own.
        /// </summary>
        public const string DefaultFolderName = "Default";
        public const string DeletedFolderName = "Deleted";

        private GamePrefabToolData folderData;
        private bool assetSavingIsPaused;

        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;

        public string ToolName => "GamePrefabTool";
        public int EditorToolTypeId => 58;
        public Type EditorDataType => typeof(GamePrefabToolData);
        public BaseEditorToolData ToolData => folderData;

        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
        }

        public bool FolderListNotEmpty()
        {
            return folderData.Folders.Count > 0;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Changes made through it are not persisted until
        /// PersistStateChanges is called.
        /// </summary>
        public Dictionary<Guid, FolderToolMetaDataModel> getFoldersforGame()
        {
            return folderData.Folders;
        }

        /// <summary>
        /// Any name that is not empty or whitespace, other than the names of the game's own
        /// folders.
        /// </summary>
        public bool IsValidFolderName(string proposedName)
        {
            return !string.IsNullOrWhiteSpace(proposedName) && proposedName != DefaultFolderName && proposedName != DeletedFolderName;
        }

        /// <summary>
        /// The name is taken as given; IsValidFolderName is the check for it. Each call makes a new
        /// folder, so the same name given twice gives two folders.
        /// </summary>
        public Guid addFolder(string folderName)
        {
            FolderToolMetaDataModel folder = new FolderToolMetaDataModel(Guid.NewGuid(), folderName);
            folderData.Folders[folder.FolderGuid] = folder;
            PersistStateChanges();
            return folder.FolderGuid;
        }

        /// <summary>
        /// Removing an unknown id changes nothing but still persists. After the default or deleted
        /// folder is removed, the next getOrMake call creates a new one under a new id.
        /// </summary>
        public void RemoveFolder(Guid folderID)
        {
            folderData.Folders.Remove(folderID);
            PersistStateChanges();
        }

        public void setFolderName(Guid folderID, string folderName)
        {
            // An unknown folder id throws KeyNotFoundException, here and in the two asset methods
            // below.
            folderData.Folders[folderID].folderName = folderName;
            PersistStateChanges();
        }

        public void addAssetToFolder(ulong assetId, Guid folderID)
        {
            // A folder's objects form a set, so adding one twice keeps a single entry.
            folderData.Folders[folderID].assetlist.Add(assetId);
            PersistStateChanges();
        }

        public void removeAssetFromFoler(ulong assetId, Guid folderID)
        {
            folderData.Folders[folderID].assetlist.Remove(assetId);
            PersistStateChanges();
        }

        public FolderToolMetaDataModel getOrMakeDefaultAssetFolder()
        {
            // The stored id is replaced before the lookup. An unset id (Guid.Empty) or a removed
            // folder is thereby swapped for the newly made one.
            folderData.DefaultFolderGuid = GetOrMakeFolder(folderData.DefaultFolderGuid, DefaultFolderName);
            return folderData.Folders[folderData.DefaultFolderGuid];
        }

        public FolderToolMetaDataModel getOrMakeDeletedAssetsFolder()
        {
            folderData.DeletedFolderGuid = GetOrMakeFolder(folderData.DeletedFolderGuid, DeletedFolderName);
            return folderData.Folders[folderData.DeletedFolderGuid];
        }

        /// <summary>
        /// Any id not in Folders, Guid.Empty included, makes a new folder under a fresh id. An
        /// existing folder is returned with nothing persisted.
        /// </summary>
        private Guid GetOrMakeFolder(Guid folderID, string folderName)
        {
            if (folderData.Folders.ContainsKey(folderID))
            {
                return folderID;
            }
            FolderToolMetaDataModel folder = new FolderToolMetaDataModel(Guid.NewGuid(), folderName);
            folderData.Folders[folder.FolderGuid] = folder;
            PersistStateChanges();
            return folder.FolderGuid;
        }

        /// <summary>
        /// This must run before any folder method, as folderData is null until then. Data of
        /// another type throws InvalidCastException.
        /// </summary>
        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            folderData = (GamePrefabToolData)data;
        }

        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            folderData = (GamePrefabToolData)data;
        }

        public void PersistStateChanges()
        {
            // With no subscriber, nothing is saved. The live folderData is sent, not a copy.
            if (OnPersistStateRequired != null)
            {
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, folderData));
            }
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new GamePrefabToolData();
        }

        /// <summary>
        /// Changes are persisted as they are made, so pausing only marks the tool as paused.
        /// </summary>
        public void PauseAssetSaving()
        {
            assetSavingIsPaused = true;
        }

        public void UnPauseAssetSaving(bool saveGame)
        {
            assetSavingIsPaused = false;
        }

        public void DisposeTool()
        {
            if (OnToolDisposed != null)
            {
                OnToolDisposed(this, new ToolDisposedEventArgs(this));
            }
        }
    }
}

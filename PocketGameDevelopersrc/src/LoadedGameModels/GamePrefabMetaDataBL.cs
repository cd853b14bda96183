/*
 * Keeps the editor's list of asset folder view models in step with the folder data stored in the
 * loaded game. The constructor builds one FolderContentsVM for each stored folder, with that
 * folder's asset IDs. When the game has no folders yet, it creates the default and deleted-assets
 * folders instead. Every method fetches a fresh GamePrefabTool from the loaded game's editor tools
 * system, makes one change and then disposes it, so no tool is held between calls. Stored data
 * goes through the loaded game's provider, while the view models get the parent panel and the
 * editor's own provider.
 */
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    public class GamePrefabMetaDataBL : BasePropertyChangeNotifier
    {
        private ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        private FolderPanelViewModel ParentVM;
        /// <summary>
        /// The constructor fills this list, and AddNewFolder and the two get folder methods append
        /// to it. DeleteFolder and Rename change only the stored data, not this list.
        /// </summary>
        public List<FolderContentsVM> Folders { get; set; }

        public GamePrefabMetaDataBL(FolderPanelViewModel folderModel, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            ParentVM = folderModel;
            Folders = new List<FolderContentsVM>();
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            if (gameFolder.FolderListNotEmpty())
            {
                foreach(var folder in gameFolder.getFoldersforGame())
                {
                    FolderContentsVM newFolder = new FolderContentsVM(folder.Key, folder.Value.folderName, ParentVM, systemProvider);
                    // A folder whose asset list is null still gets a view model, just with no
                    // asset IDs.
                    if(folder.Value.assetlist != null)
                    {
                        foreach(ulong assetID in folder.Value.assetlist)
                        {
                            newFolder.AssetIDs.Add(assetID);
                        }
                    }
                    Folders.Add(newFolder);
                }
            }
            else
            {
                //when creating a new game then there should be no folders so we add the default and deleted folders.
                getDefaultAssetsFolder();
                getDeletedAssetsFolder();
            }
            // The tool is disposed once every folder has been read or created, in the same get,
            // act, dispose order the methods below follow.
            gameFolder.DisposeTool();
        }
        public void AddAssetToFolderData(ulong AssetId, Guid folderID)//sets this asset as being in the folder
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            gameFolder.addAssetToFolder(AssetId, folderID);
            gameFolder.DisposeTool();
        }
        public void RemoveAssetFromFolderData(ulong AssetId, Guid folderID)//this removes the asset from the specified folder
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            gameFolder.removeAssetFromFoler(AssetId, folderID);
            gameFolder.DisposeTool();
        }
        public FolderContentsVM AddNewFolder(string name)//give the folders name. there is no system/private named folders except the deleted assets and the default assets folder
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            string folderName = name;
            // The Guid the tool returns becomes the view model's folder ID, so later calls with
            // that Guid refer to this stored folder.
            Guid newFolderID = gameFolder.addFolder(folderName);
            FolderContentsVM newFolder = new FolderContentsVM(newFolderID, folderName, ParentVM, systemProvider);
            Folders.Add(newFolder);
            gameFolder.DisposeTool();
            return newFolder;
        }
        public void DeleteFolder(Guid FolderID)//removes the folder from game data
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            gameFolder.RemoveFolder(FolderID);
            gameFolder.DisposeTool();
        }
        public FolderContentsVM getDeletedAssetsFolder()
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            var deletedFolder = gameFolder.getOrMakeDeletedAssetsFolder();//get or create the deleted assets folder
            FolderContentsVM newFolder = new FolderContentsVM(deletedFolder.FolderGuid, deletedFolder.folderName, ParentVM, systemProvider);
            // Each call appends another view model, so calling this when the folder is already in
            // Folders adds a second entry with the same Guid.
            Folders.Add(newFolder);
            gameFolder.DisposeTool();
            return newFolder;
        }
        public FolderContentsVM getDefaultAssetsFolder()
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            var newDefaultFolder = gameFolder.getOrMakeDefaultAssetFolder();//get or create the default assets folder
            FolderContentsVM newFolder = new FolderContentsVM(newDefaultFolder.FolderGuid, newDefaultFolder.folderName, ParentVM, systemProvider);
            Folders.Add(newFolder);
            gameFolder.DisposeTool();
            return newFolder;
        }
        public void Rename(Guid folderID, string newFolderName)
        {
            GamePrefabTool gameFolder = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            // A name that fails IsValidFolderName is dropped, and the caller gets no signal that
            // nothing changed.
            if (gameFolder.IsValidFolderName(newFolderName) == true)
            {
                gameFolder.setFolderName(folderID, newFolderName);
            }
            gameFolder.DisposeTool();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Serialization;
using CaldaTra.Platform;

namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Hands out editor tools bound to the data they keep for an asset, or for the whole game, and
    /// stores that data per asset and tool id in one file in the loaded game's directory. Tools of
    /// the same asset and type share one data object; every change a tool persists is written out
    /// at once, or once at the end of a tool transaction.
    /// </summary>
    public class EditorToolsSystem : IEditorToolsSystem
    {
        /// <summary>
        /// Game-wide tool data is kept under this id, which no asset is given.
        /// </summary>
        private const ulong GameStateAssetId = 0;

        private const string EditorToolDataFileName = "EditorToolData.edtools";

        private ISystemProvider systemProvider;
        private IFilePathSystem filePath;
        private IFileSystemAccessor fileAccessor;
        private ILogSystem log;

        /// <summary>
        /// The tool data of the game in <c>headerGameDirectory</c>; read again when another game is
        /// loaded.
        /// </summary>
        private EditorToolDataHeader header;
        private string headerGameDirectory;

        /// <summary>
        /// The asset id each live tool was bound to; a tool leaves this when it is disposed.
        /// </summary>
        private Dictionary<IEditorTool, ulong> liveToolAssetIds;

        private int transactionDepth;
        private bool headerChangedDuringTransaction;

        public EditorToolsSystem()
        {
            header = new EditorToolDataHeader();
            liveToolAssetIds = new Dictionary<IEditorTool, ulong>();
        }

        public void Initialize(ISystemProvider provider)
        {
            systemProvider = provider;
            filePath = provider.GetSystem<IFilePathSystem>();
            fileAccessor = provider.GetSystem<IFileSystemAccessor>();
            log = provider.GetSystem<ILogSystem>();
        }

        public void PostInitialize(ISystemProvider provider)
        {
        }

        public T GetToolWithStateForGame<T>() where T : IEditorTool
        {
            T tool = CreateTool<T>(GameStateAssetId);
            tool.SetEditorData(DataForTool(tool, GameStateAssetId), GameStateAssetId);
            return tool;
        }

        public T GetToolWithAssetState<T>(ISerializableReferenceAsset asset) where T : IEditorTool
        {
            T tool = CreateTool<T>(asset.SerializedAssetId);
            tool.SetEditorData(DataForTool(tool, asset.SerializedAssetId), asset);
            return tool;
        }

        public T GetToolWithAssetState<T>(ulong assetId) where T : IEditorTool
        {
            T tool = CreateTool<T>(assetId);
            tool.SetEditorData(DataForTool(tool, assetId), assetId);
            return tool;
        }

        public List<IEditorTool> GetAllToolsWithStateForGame()
        {
            List<IEditorTool> gameTools = new List<IEditorTool>();
            foreach (KeyValuePair<IEditorTool, ulong> toolAndAsset in liveToolAssetIds)
            {
                if (toolAndAsset.Value == GameStateAssetId)
                {
                    gameTools.Add(toolAndAsset.Key);
                }
            }
            return gameTools;
        }

        /// <summary>
        /// An asset without tool data gets an empty collection.
        /// </summary>
        public EditorToolDataCollectionForAsset GetAllToolDataForAsset(ulong asset)
        {
            if (LoadedHeader().TryGetDataForAsset(asset, out EditorToolDataCollectionForAsset data))
            {
                return data;
            }
            return new EditorToolDataCollectionForAsset();
        }

        /// <summary>
        /// Only assets that have tool data appear in the result.
        /// </summary>
        public Dictionary<ulong, EditorToolDataCollectionForAsset> GetAllToolDatasForAssets(List<ulong> assets)
        {
            Dictionary<ulong, EditorToolDataCollectionForAsset> datas = new Dictionary<ulong, EditorToolDataCollectionForAsset>();
            EditorToolDataHeader loadedHeader = LoadedHeader();
            for (int i = 0; i < assets.Count; i++)
            {
                if (loadedHeader.TryGetDataForAsset(assets[i], out EditorToolDataCollectionForAsset data))
                {
                    datas[assets[i]] = data;
                }
            }
            return datas;
        }

        public void ImportEditorToolData(Dictionary<ulong, EditorToolDataCollectionForAsset> assetEditorData)
        {
            EditorToolDataHeader loadedHeader = LoadedHeader();
            foreach (KeyValuePair<ulong, EditorToolDataCollectionForAsset> assetAndData in assetEditorData)
            {
                loadedHeader.MergeToolDataForAsset(assetAndData.Key, assetAndData.Value);
            }
            SaveHeader();
        }

        /// <summary>
        /// Ids missing from the remapping are kept as they are.
        /// </summary>
        public void ImportAndRemapIdsForEditorToolData(
            Dictionary<ulong, EditorToolDataCollectionForAsset> assetEditorDataWithOldIds,
            Dictionary<ulong, ulong> assetIdRemapping)
        {
            EditorToolDataHeader loadedHeader = LoadedHeader();
            foreach (KeyValuePair<ulong, EditorToolDataCollectionForAsset> assetAndData in assetEditorDataWithOldIds)
            {
                assetAndData.Value.RemapAssetIds(assetIdRemapping);
                if (!assetIdRemapping.TryGetValue(assetAndData.Key, out ulong newAssetId))
                {
                    newAssetId = assetAndData.Key;
                }
                loadedHeader.MergeToolDataForAsset(newAssetId, assetAndData.Value);
            }
            SaveHeader();
        }

        /// <summary>
        /// Transactions nest; the tool data file is written once, when the outermost one finishes.
        /// </summary>
        public void BeginToolTransaction()
        {
            transactionDepth++;
        }

        public void FinishToolTransaction()
        {
            if (transactionDepth == 0)
            {
                return;
            }
            transactionDepth--;
            if (transactionDepth == 0 && headerChangedDuringTransaction)
            {
                headerChangedDuringTransaction = false;
                SaveHeader();
            }
        }

        private T CreateTool<T>(ulong assetId) where T : IEditorTool
        {
            T tool = Activator.CreateInstance<T>();
            tool.Register(this, systemProvider);
            tool.OnPersistStateRequired += Tool_OnPersistStateRequired;
            tool.OnToolDisposed += Tool_OnToolDisposed;
            liveToolAssetIds[tool] = assetId;
            return tool;
        }

        /// <summary>
        /// The stored data of this tool type for the asset; missing data is created empty and kept
        /// at once, so every tool of that type and asset works on the same object.
        /// </summary>
        private BaseEditorToolData DataForTool(IEditorTool tool, ulong assetId)
        {
            EditorToolDataHeader loadedHeader = LoadedHeader();
            if (!loadedHeader.TryGetToolDataForAsset(assetId, tool.EditorToolTypeId, out BaseEditorToolData data))
            {
                data = tool.CreateEmptyData();
                data.OwningAssetIdOfThisState = assetId;
                loadedHeader.UpdateToolData(assetId, tool.EditorToolTypeId, data);
            }
            return data;
        }

        private void Tool_OnPersistStateRequired(object sender, ToolPersistRequiredEventArgs e)
        {
            if (!liveToolAssetIds.TryGetValue(e.Tool, out ulong assetId))
            {
                assetId = e.ToolData.OwningAssetIdOfThisState;
            }
            LoadedHeader().UpdateToolData(assetId, e.Tool.EditorToolTypeId, e.ToolData);
            SaveHeader();
        }

        private void Tool_OnToolDisposed(object sender, ToolDisposedEventArgs e)
        {
            e.Tool.OnPersistStateRequired -= Tool_OnPersistStateRequired;
            e.Tool.OnToolDisposed -= Tool_OnToolDisposed;
            liveToolAssetIds.Remove(e.Tool);
        }

        /// <summary>
        /// The header of the game loaded now, read from its directory the first time after a game
        /// is loaded. Without a loaded game the data stays in memory.
        /// </summary>
        private EditorToolDataHeader LoadedHeader()
        {
            string gameDirectory = filePath.GameDirectory();
            if (string.Equals(gameDirectory, headerGameDirectory))
            {
                return header;
            }

            headerGameDirectory = gameDirectory;
            header = new EditorToolDataHeader();
            if (!string.IsNullOrEmpty(gameDirectory))
            {
                string headerPath = Path.Combine(gameDirectory, EditorToolDataFileName);
                FileDriveTypeDefinition drive = filePath.GameDriveLocation();
                if (fileAccessor.FileExists(headerPath, drive))
                {
                    try
                    {
                        using (Stream stream = fileAccessor.FileReadStream(headerPath, drive))
                        {
                            header = ProtoBuf.Serializer.Deserialize<EditorToolDataHeader>(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.LogErrorSource("Could not read editor tool data {0}: {1}", LogDomainType.CaldaTra, headerPath, ex.Message);
                        header = new EditorToolDataHeader();
                    }
                }
            }
            return header;
        }

        private void SaveHeader()
        {
            if (transactionDepth > 0)
            {
                headerChangedDuringTransaction = true;
                return;
            }

            EditorToolDataHeader loadedHeader = LoadedHeader();
            if (string.IsNullOrEmpty(headerGameDirectory))
            {
                return;
            }

            string headerPath = Path.Combine(headerGameDirectory, EditorToolDataFileName);
            if (!fileAccessor.DirectoryExists(headerGameDirectory))
            {
                fileAccessor.CreateDirectory(headerGameDirectory);
            }
            using (Stream stream = fileAccessor.FileWriteStream(headerPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
            {
                ProtoBuf.Serializer.Serialize(stream, loadedHeader);
            }
        }
    }
}

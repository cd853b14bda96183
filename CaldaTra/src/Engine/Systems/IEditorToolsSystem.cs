using Microsoft.Win32.SafeHandles;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Editor tools are like profilers, tools that track data about other assets (right now, usually
    /// from a user-level-interaction perspective) and provide additional information and metadata
    /// about those assets that is later serialized and stored out to disk.
    /// 
    /// Additionally, editor tools have an interface for serializing out their tool metadata back to the
    /// loaded whatever-it-is, and they can use multiple streams if needed to load in any of their
    /// required data.
    /// 
    /// Any metadata that I want to access in the future, I should add an editor tool. It might not
    /// always be added, but it will be accessible, but that should be connected to asset type
    /// 
    /// Additionally, editor tools do not need internal forms of lifetime management. They can store
    /// the relevant asset IDs, which will manage the lifetime of everything loaded. It's just a matter of
    /// only loading them when the assets are loaded, so we have the appropriate tool at hand. There probably
    /// should not be memory-cached assets copies of these tools, but we shall see, can always come up
    /// with general tools to manage some things.
    /// 
    /// The only "game specific" types of editor tools I can think of are ones where
    /// you want to inject functionality/buttons into various entities (trigger action sets are one where
    /// you have an "edit" popup appear when you are editing these). We'll just say that is out of
    /// scope, we don't need tools having access to the DOM of unique objects for every game. Maybe
    /// they will exist... maybe not...
    /// </summary>
    public interface IEditorToolsSystem : ISystem
    {
        /// <summary>
        /// Returns the tool of type T that holds game-wide state.
        /// </summary>
        T GetToolWithStateForGame<T>() where T : IEditorTool;

        /// <summary>
        /// Returns the tool of type T that holds state for a given asset.
        /// </summary>
        T GetToolWithAssetState<T>(ISerializableReferenceAsset asset) where T : IEditorTool;

        /// <summary>
        /// Same lookup, with the asset given by ID.
        /// </summary>
        T GetToolWithAssetState<T>(ulong assetId) where T : IEditorTool;

        /// <summary>
        /// Returns every tool that holds game-wide state.
        /// </summary>
        List<IEditorTool> GetAllToolsWithStateForGame();

        /// <summary>
        /// Returns all tool data stored for an asset.
        /// </summary>
        EditorToolDataCollectionForAsset GetAllToolDataForAsset(ulong asset);

        /// <summary>
        /// Returns tool data for each asset in the list, keyed by asset ID.
        /// </summary>
        Dictionary<ulong, EditorToolDataCollectionForAsset> GetAllToolDatasForAssets(List<ulong> assets);

        /// <summary>
        /// Loads tool data exported with an asset pack.
        /// </summary>
        void ImportEditorToolData(Dictionary<ulong, EditorToolDataCollectionForAsset> assetEditorData);

        /// <summary>
        /// Imports tool data and translates old asset IDs through the remapping, so that data
        /// follows assets that were given new IDs.
        /// </summary>
        void ImportAndRemapIdsForEditorToolData(
            Dictionary<ulong, EditorToolDataCollectionForAsset> assetEditorDataWithOldIds,
            Dictionary<ulong, ulong> assetIdRemapping);

        /// <summary>
        /// Tool changes between Begin and Finish are grouped into a single transaction.
        /// </summary>
        void BeginToolTransaction();

        /// <summary>
        /// Ends the transaction started by BeginToolTransaction.
        /// </summary>
        void FinishToolTransaction();
    }
}

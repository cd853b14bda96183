using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Stores all editor tool data along with their respective asset Ids. 
    /// Used for Stray's custom file translation, replacing the normal content pipeline and it's need to switch between code scheme/editor scheme for editing.
    /// </summary>
    [ProtoContract]
    public class EditorToolDataHeader
    {
        /// <summary>
        /// AssetId to Collection of data associated with that asset.
        /// Each collection is set up for the given AssetId, and can store any number of Editor Tools for that asset.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<ulong, EditorToolDataCollectionForAsset> StatePerAssetInThisFile { get; set; }

        /// <summary>
        /// Starts with an empty map so lookups work on a newly created header.
        /// </summary>
        public EditorToolDataHeader()
        {
            this.StatePerAssetInThisFile = new Dictionary<ulong, EditorToolDataCollectionForAsset>();
        }

        public bool HasDataforAsset(ulong assetId)
        {
            return this.StatePerAssetInThisFile.ContainsKey(assetId);
        }

        /// <summary>
        /// False both when the asset is unknown and when the asset has no data for this tool; data
        /// is null then.
        /// </summary>
        public bool TryGetToolDataForAsset(ulong assetId, int toolId, out BaseEditorToolData data)
        {
            data = null;
            if(StatePerAssetInThisFile.TryGetValue(assetId, out EditorToolDataCollectionForAsset assetCollection))
            {
                if(assetCollection.EditorToolDataPerToolId.TryGetValue(toolId, out BaseEditorToolData toolData))
                {
                    data = toolData;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Given an asset Id and a collection of tool data, this will attempt to merge the input into the existing collection if present, or otherwise replace entirely. 
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="toMerge"></param>
        public void MergeToolDataForAsset(ulong assetId, EditorToolDataCollectionForAsset toMerge)
        {
            if(!StatePerAssetInThisFile.TryGetValue(assetId, out EditorToolDataCollectionForAsset currentState))
            {
                currentState = new EditorToolDataCollectionForAsset();
                StatePerAssetInThisFile[assetId] = toMerge;
            }

            currentState.MergeEditorToolData(toMerge);
        }

        /// <summary>
        /// Creates the asset's collection on first use, then replaces any data stored for this tool
        /// id.
        /// </summary>
        public void UpdateToolData(ulong assetId, int toolId, BaseEditorToolData data)
        {
            if(!StatePerAssetInThisFile.TryGetValue(assetId, out EditorToolDataCollectionForAsset toolDataForAsset))
            {
                toolDataForAsset = new EditorToolDataCollectionForAsset();
                StatePerAssetInThisFile[assetId] = toolDataForAsset;
            }

            toolDataForAsset.UpdateToolState(toolId, data);
        }

        public bool TryGetDataForAsset(ulong assetId, out EditorToolDataCollectionForAsset data)
        {
            return StatePerAssetInThisFile.TryGetValue(assetId, out data);
        }
    }

    /// <summary>
    /// Not an instance this would be used on, just a convenience wrapper to prevent injecting keypairs.
    /// Serializable tool data contained in this is what's stored in files.
    /// </summary>
    [ProtoContract]
    public class EditorToolDataCollectionForAsset
    {
        /// <summary>
        /// Tool type id -> metadata for the given tool type with respect to this asset.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<int, BaseEditorToolData> EditorToolDataPerToolId { get; set; }

        public EditorToolDataCollectionForAsset()
        {
            this.EditorToolDataPerToolId = new Dictionary<int, BaseEditorToolData>();
        }

        public void UpdateToolState(int toolId, BaseEditorToolData toUpdate)
        {
            this.EditorToolDataPerToolId[toolId] = toUpdate;
        }

        public bool TryGetEditorToolDataForToolId(int toolId, out BaseEditorToolData foundState)
        {
            return this.EditorToolDataPerToolId.TryGetValue(toolId, out foundState);
        }

        /// <summary>
        /// Each tool remaps its own references first, then its owning asset id is updated; ids
        /// missing from the map are kept as they are.
        /// </summary>
        public void RemapAssetIds(Dictionary<ulong, ulong> remapping)
        {
            // Keys are copied to a list so the loop is not tied to the dictionary's live key
            // enumeration.
            var toolIds = this.EditorToolDataPerToolId.Keys.ToList();
            for (int i = 0; i < toolIds.Count; i++)
            {
                int curToolId = toolIds[i];

                var curState = this.EditorToolDataPerToolId[curToolId];
                curState.RemapAssetIds(remapping);

                ulong originalStateKey = curState.OwningAssetIdOfThisState;
                if (!remapping.TryGetValue(originalStateKey, out ulong correctedStateKey))
                {
                    correctedStateKey = originalStateKey;
                }
                curState.OwningAssetIdOfThisState = correctedStateKey;
            }
        }


        /// <summary>
        /// Iterates through all editor tools and merges their data states, with some caveats.
        /// Currently, if at a tool data level something isn't implemented properly, you'll just lose your editor data.
        /// </summary>
        /// <param name="toMerge"></param>
        public void MergeEditorToolData(EditorToolDataCollectionForAsset toMerge)
        {
            var toolIds = toMerge.EditorToolDataPerToolId.Keys.ToList();
            for (int i = 0, toolIdsCount = toolIds.Count; i < toolIdsCount; i++)
            {
                int curToolId = toolIds[i];
                BaseEditorToolData curState = toMerge.EditorToolDataPerToolId[curToolId];
                // Existing tool data merges the incoming state in place; new tool ids get a deep
                // copy so later edits to the source do not leak into this collection.
                if (this.EditorToolDataPerToolId.ContainsKey(curToolId))
                {
                    this.EditorToolDataPerToolId[curToolId].MergeState(curState);
                }
                else
                {
                    this.EditorToolDataPerToolId[curToolId] = curState.DeepCopy();
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// The game's object folders by id, and which of them are the default and the deleted-objects
    /// folder (Guid.Empty until made).
    /// </summary>
    [ProtoContract]
    public class GamePrefabToolData : BaseEditorToolData
    {
        /// <summary>
        /// These numbers are the protobuf field tags. Changing or reusing one stops stored data
        /// from reading back into the same property.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<Guid, FolderToolMetaDataModel> Folders { get; set; }
        [ProtoMember(2)]
        public Guid DefaultFolderGuid { get; set; }
        [ProtoMember(3)]
        public Guid DeletedFolderGuid { get; set; }

        public GamePrefabToolData()
        {
            Folders = new Dictionary<Guid, FolderToolMetaDataModel>();
        }

        public override BaseEditorToolData DeepCopy()
        {
            // Each folder gets a new model and a new object set, so changes to the copy never
            // reach this data.
            GamePrefabToolData copy = new GamePrefabToolData()
            {
                OwningAssetIdOfThisState = this.OwningAssetIdOfThisState,
                DefaultFolderGuid = this.DefaultFolderGuid,
                DeletedFolderGuid = this.DeletedFolderGuid
            };
            foreach (FolderToolMetaDataModel folder in Folders.Values)
            {
                FolderToolMetaDataModel folderCopy = new FolderToolMetaDataModel(folder.FolderGuid, folder.folderName);
                folderCopy.assetlist.UnionWith(folder.assetlist);
                copy.Folders[folder.FolderGuid] = folderCopy;
            }
            return copy;
        }

        /// <summary>
        /// Incoming folders are added, and their objects join a folder of the same id. The
        /// incoming default and deleted folders are used only where this data has none.
        /// </summary>
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            GamePrefabToolData incoming = (GamePrefabToolData)toMergeIn;
            foreach (FolderToolMetaDataModel folder in incoming.Folders.Values)
            {
                // A folder already here keeps its own name. The incoming name is used only for a
                // folder made new.
                if (!Folders.TryGetValue(folder.FolderGuid, out FolderToolMetaDataModel existing))
                {
                    existing = new FolderToolMetaDataModel(folder.FolderGuid, folder.folderName);
                    Folders[folder.FolderGuid] = existing;
                }
                existing.assetlist.UnionWith(folder.assetlist);
            }
            // Guid.Empty means not yet made. An id already set here wins over the incoming one.
            if (DefaultFolderGuid == Guid.Empty)
            {
                DefaultFolderGuid = incoming.DefaultFolderGuid;
            }
            if (DeletedFolderGuid == Guid.Empty)
            {
                DeletedFolderGuid = incoming.DeletedFolderGuid;
            }
        }

        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
            foreach (FolderToolMetaDataModel folder in Folders.Values)
            {
                // Ids not in the map stay as they are. Old ids mapped to the same new id collapse
                // into one entry: {1, 2} with 1→5 and 2→5 becomes {5}.
                folder.assetlist = new HashSet<ulong>(folder.assetlist.Select(a => oldToNewAssetIds.TryGetValue(a, out ulong newId) ? newId : a));
            }
        }
    }
}

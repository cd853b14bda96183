using System;
using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// One folder of the game's object list: its id, its name and the ids of the prefabs filed in
    /// it. Kept in GamePrefabToolData.
    /// </summary>
    [ProtoContract]
    public class FolderToolMetaDataModel
    {
        [ProtoMember(1)]
        public Guid FolderGuid { get; set; }
        [ProtoMember(2)]
        public string folderName { get; set; }
        [ProtoMember(3)]
        public HashSet<ulong> assetlist { get; set; }

        public FolderToolMetaDataModel()
        {
            assetlist = new HashSet<ulong>();
        }

        public FolderToolMetaDataModel(Guid folderGuid, string folderName)
        {
            this.FolderGuid = folderGuid;
            this.folderName = folderName;
            assetlist = new HashSet<ulong>();
        }
    }
}

using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// The names the game gives its entity tags, keyed by the tag's value.
    /// </summary>
    [ProtoContract]
    public class EntityTagToolData : BaseEditorToolData
    {
        [ProtoMember(1)]
        public Dictionary<ulong, string> TagNames { get; set; }

        public EntityTagToolData()
        {
            TagNames = new Dictionary<ulong, string>();
        }

        public override BaseEditorToolData DeepCopy()
        {
            return new EntityTagToolData()
            {
                OwningAssetIdOfThisState = this.OwningAssetIdOfThisState,
                TagNames = new Dictionary<ulong, string>(this.TagNames)
            };
        }

        /// <summary>
        /// Incoming names replace names of the same tag; other names are kept.
        /// </summary>
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            foreach (KeyValuePair<ulong, string> tagAndName in ((EntityTagToolData)toMergeIn).TagNames)
            {
                TagNames[tagAndName.Key] = tagAndName.Value;
            }
        }

        /// <summary>
        /// Tag names hold no asset ids, so there is nothing to remap.
        /// </summary>
        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
        }
    }
}

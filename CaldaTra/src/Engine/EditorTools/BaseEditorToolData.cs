using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Base of the data an editor tool keeps for one asset, stored by tool id in
    /// EditorToolDataCollectionForAsset. ProtoInclude tags 10 to 18 pick the stored subtype and
    /// must not change or be used again, or saved editor data will not load.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10, typeof(AudioClipToolData))]
    [ProtoInclude(11, typeof(ComposedMusicAudioClipToolData))]
    [ProtoInclude(12, typeof(EntityPrefabToolData))]
    [ProtoInclude(13, typeof(SceneToolData))]
    [ProtoInclude(14, typeof(SpriteAnimationToolData))]
    [ProtoInclude(15, typeof(SpriteAtlasToolData))]
    [ProtoInclude(16, typeof(StateEditorToolData))]
    [ProtoInclude(17, typeof(UIScreenToolData))]
    [ProtoInclude(18, typeof(EntityTagToolData))]
    [ProtoInclude(19, typeof(GamePrefabToolData))]
    public abstract class BaseEditorToolData
    {
        /// <summary>
        /// The asset this data describes; remapped with the asset when ids change on import.
        /// </summary>
        [ProtoMember(1)]
        public ulong OwningAssetIdOfThisState { get; set; }

        /// <summary>
        /// A copy that shares no mutable state with this one.
        /// </summary>
        public abstract BaseEditorToolData DeepCopy();

        /// <summary>
        /// Takes the incoming data of the same subtype into this one.
        /// </summary>
        public abstract void MergeState(BaseEditorToolData toMergeIn);

        /// <summary>
        /// Rewrites asset ids the data refers to; ids missing from the map stay as they are.
        /// </summary>
        public abstract void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds);
    }
}

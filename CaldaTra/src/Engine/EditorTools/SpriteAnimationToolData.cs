using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Editor state for sprite animations of one asset, serialized with protobuf-net; member
    /// numbers are the wire format, so existing ones must not be renumbered or reused.
    /// </summary>
    [ProtoContract]
    public class SpriteAnimationToolData : BaseEditorToolData
    {
        /// <summary>
        /// Frame edge in pixels used until an asset records its own default.
        /// </summary>
        public const int DefaultDefaultAnimationFrameDimension = 16;
        
        /// <summary>
        /// Animation ids may repeat, because RegisterAnimation and MergeState append without
        /// checking for duplicates.
        /// </summary>
        [ProtoMember(1)]
        public List<ulong> OwnedAnimations { get; set; }
        
        /// <summary>
        /// The last animationFrame created. Used as a default size for future animation frames
        /// </summary>
        [ProtoMember(2)]
        public int DefaultAnimationFrameDimensionsForAsset { get; set; }

        /// <summary>
        /// Whether this asset's state has been modified from it's serialized version
        /// </summary>
        [ProtoMember(3)]
        public bool AnimationsForEntityAreModified { get; set; }
        
        /// <summary>
        /// Whether this asset was imported or not - used for the store and labelling some critical information about the asset.
        /// </summary>
        [ProtoMember(4)]
        public bool IsImportedFromStore { get; set; }

        /// <summary>
        /// Whether this asset was checked out by a user
        /// </summary>
        [ProtoMember(5)]
        public bool IsLockedByUser { get; set; }
        
        /// <summary>
        /// This is whichever user is the owner of the lock. This is to preserve history if the lock is not held but the last user is needed
        /// </summary>
        [ProtoMember(6)]
        public string OwningUser { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpriteAnimationToolData()
        {
            OwnedAnimations = new List<ulong>();
            DefaultAnimationFrameDimensionsForAsset = DefaultDefaultAnimationFrameDimension;
            // OwningAssetIdOfThisState is inherited from BaseEditorToolData; it starts at 0 until
            // something assigns it.
            OwningAssetIdOfThisState = 0;
            AnimationsForEntityAreModified = false;
        }

        /// <summary>
        /// Registers an animation with the animation Editor State
        /// </summary>
        /// <param name="animationId"></param>
        public void RegisterAnimation(ulong animationId)
        {
            OwnedAnimations.Add(animationId);
        }

        /// <summary>
        /// Unregisters the animation from the animation editor state
        /// </summary>
        /// <param name="animationId"></param>
        public void UnregisterAnimation(ulong animationId)
        {
            // Removes only the first occurrence, so a duplicated id stays registered once per
            // extra copy.
            OwnedAnimations.Remove(animationId);
        }
        
        /// <summary>
        /// Appends owned animations and overwrites the other settings with the incoming values;
        /// AnimationsForEntityAreModified is left as it is.
        /// </summary>
        private void MergeState(SpriteAnimationToolData toMergeIn)
        {
            OwnedAnimations.AddRange(toMergeIn.OwnedAnimations);
            DefaultAnimationFrameDimensionsForAsset = toMergeIn.DefaultAnimationFrameDimensionsForAsset;
            IsImportedFromStore = toMergeIn.IsImportedFromStore;
            IsLockedByUser = toMergeIn.IsLockedByUser;
            OwningUser = toMergeIn.OwningUser;
        }

        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            // Throws InvalidCastException if handed data of another tool type.
            MergeState((SpriteAnimationToolData)toMergeIn);
        }

        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
            // Ids with no entry in the map are kept unchanged.
            for (int i = 0; i < OwnedAnimations.Count; i++)
            {
                var ownedAnim = OwnedAnimations[i];
                ulong newId = 0;
                if (oldToNewAssetIds.TryGetValue(ownedAnim, out newId))
                {
                    OwnedAnimations[i] = newId;
                }
            }
        }

        /// <summary>
        /// Copies only the animation list and default frame size; the modified, store, lock and
        /// owning-user fields come back with their default values, and OwningAssetIdOfThisState
        /// comes back as 0.
        /// </summary>
        public override BaseEditorToolData DeepCopy()
        {
            var ownedAnimations = new List<ulong>();
            ownedAnimations.AddRange(OwnedAnimations);
            var defaultAnimationFrameDimensionsForAsset = DefaultAnimationFrameDimensionsForAsset;
            return new SpriteAnimationToolData
            {
                OwnedAnimations = ownedAnimations,
                DefaultAnimationFrameDimensionsForAsset = defaultAnimationFrameDimensionsForAsset
            };
        }
    }
}

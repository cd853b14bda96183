/*
 * Contract for an asset with a ulong serialized id and an originating system provider, which can
 * add assets to an unload group, report the ObjectHandles it owns, and react to being unloaded.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
    public interface ISerializableReferenceAsset
    {
        public ulong SerializedAssetId { get; set; }

        ISystemProvider OriginSystemProvider { get; }

        /// <summary>
        /// The group is a HashSet, so adding the same asset twice leaves a single entry.
        /// </summary>
        void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload);
        void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned);
        void HandleAssetUnloaded();
    }
}

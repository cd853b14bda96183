/*
 * A List<T> that can be referenced as a serializable asset, carrying an asset id and the system
 * provider it was created with. Its unload-group, handle-gathering and unload members throw
 * NotSupportedException, so any code that reaches them through ISerializableReferenceAsset gets
 * that exception.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Referencing
{
    public class ReferenceableList<T> : List<T>, ISerializableReferenceAsset
    {
        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider { get { return systemProvider; } }

        private ISystemProvider systemProvider;

        public ReferenceableList(ISystemProvider systemProvider) : base()
        {
            this.systemProvider = systemProvider;
        }

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            throw new NotSupportedException();
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            throw new NotSupportedException();
        }

        public void HandleAssetUnloaded()
        {
            throw new NotSupportedException();
        }
    }
}

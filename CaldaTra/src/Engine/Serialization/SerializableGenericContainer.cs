/*
 * Wraps an object-to-object dictionary as a serializable reference asset so it can go through the
 * atom-based serialization path. The dictionary is its only atom: RetrieveSerializableAtoms emits
 * it, and ReconstructFromAtoms reads it back from the node one past currentIndex and reports a
 * single child.
 */
using System.Collections.Generic;
using CaldaTra.ExtensionMethods;
using System;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using ProtoBuf;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SerializableGenericContainer : ISerializableReferenceAsset
    {
        private ISystemProvider systemProvider;

        public Dictionary<object, object> Container { get; set; }
        /// <summary>
        /// DeserializedPackageToRegister.Remap overwrites this when the container is one of a
        /// package's assets.
        /// </summary>
        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider { get { return systemProvider; } }

        public SerializableGenericContainer()
        {

        }

        public SerializableGenericContainer(Dictionary<object, object> container)
        {
            Container = container;
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;

            // A value of another type at that position throws InvalidCastException.
            Container = (Dictionary<object, object>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Container);
        }
        
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            throw new NotImplementedException();
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            throw new NotImplementedException();
        }

        public void HandleAssetUnloaded()
        {
            throw new NotImplementedException();
        }
    }
}

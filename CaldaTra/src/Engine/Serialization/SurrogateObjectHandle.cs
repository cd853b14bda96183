/*
 * Converts an ObjectHandle to its reference id and handle type for protobuf. When serializing, the
 * live handle is kept and returned as is; after deserialization only the id and type exist, so the
 * asset cache system supplies a placeholder handle instead. Its serialization callbacks do
 * nothing.
 */
using System;
using CaldaTra.Engine.Referencing;
using ProtoBuf;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateObjectHandle : ISerializableTransformTarget<ObjectHandle>, ISerializableCallbacks
	{
		[ProtoMember(1)]
		public SurrogateTypeFast HandleType { get; set; }

		/// <summary>
		/// Not a protobuf member, so it is set only by PopulateWithSourceTyped or by the first
		/// reconstruction.
		/// </summary>
		private ObjectHandle actualHandle;

		[ProtoMember(2)]
		public ulong HandleId { get; set; }

		public SurrogateObjectHandle()
		{
		}

		public SurrogateObjectHandle(ObjectHandle handle, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(handle, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((ObjectHandle)source, serializationContext);
		}

		public void PopulateWithSourceTyped(ObjectHandle source, StraySerializationContext serializationContext)
		{
			HandleId = source.SerializedReferenceId;
			HandleType = new SurrogateTypeFast(source.GetHandleType(), serializationContext);
			actualHandle = source;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public ObjectHandle ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			if(actualHandle == null)
			{
				Type handleType = HandleType.ReconstructSourceTyped(serializationContext);
				// The placeholder is stored in actualHandle, so later calls return the same handle
				// rather than requesting another.
				actualHandle = serializationContext.SystemProvider.GetSystem<IAssetCacheSystem>().RequestUnregisteredPlaceholderHandle(HandleId, handleType);
			}
			return actualHandle;
		}

		public void OnBeforeSerialize(StraySerializationContext context)
		{

		}

		public void OnAfterDeserialize(StraySerializationContext context)
		{

		}
	}
}

/*
 * Serializes a SpriteImage as its source rectangle, which is a protobuf member, plus a handle to
 * the atlas it belongs to, which is carried as one atom. On reading, ReconstructFromAtoms restores
 * the atlas handle. ReconstructSourceTyped then builds the image from that handle, the decoded
 * rectangle and the context's system provider.
 */
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateSpriteImage : ISerializableTransformTarget<SpriteImage>, ISerializableAtom
	{
		[ProtoMember(1)]
		public SerializableRectangle SourceRectangle { get; set; }

		ObjectHandle<SpriteAtlas> rootAtlas;

		public SurrogateSpriteImage()
		{
			//need a parameterless constructor for protobuf
		}

		public SurrogateSpriteImage(SpriteImage spr, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(spr, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((SpriteImage)source, serializationContext);
		}

		public void PopulateWithSourceTyped(SpriteImage source, StraySerializationContext serializationContext)
		{
			rootAtlas = source.SourceAtlasHandle;
			// The rectangle goes through SerializableRectangle because it is stored by value in
			// the protobuf stream.
			SourceRectangle = new SerializableRectangle(source.SourceRectangle, serializationContext);
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public SpriteImage ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			// Requires rootAtlas to be restored already, because it is passed straight into the
			// new SpriteImage.
			return new SpriteImage(rootAtlas,
			    SourceRectangle.ReconstructSourceTyped(serializationContext),
			    serializationContext.SystemProvider);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(rootAtlas);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			
			// The only child is the atlas handle, read from currentIndex + 1.
			rootAtlas = (ObjectHandle<SpriteAtlas>)thisNode.ValueAtOffset(currentIndex + 1);
		}

		#endregion
	}
}

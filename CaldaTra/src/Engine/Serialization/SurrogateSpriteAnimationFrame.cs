/*
 * Serializes a SpriteAnimationFrame as its duration, which is a protobuf member, plus a handle to
 * its SpriteImage, which is carried as one atom. RetrieveSerializableAtoms emits that handle, and
 * ReconstructFromAtoms reads it back from the next node. ReconstructSourceTyped then combines the
 * handle and the duration with the context's system provider.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateSpriteAnimationFrame : ISerializableTransformTarget<SpriteAnimationFrame>, ISerializableAtom
	{
		[ProtoMember(1)]
		public float FrameDuration { get; set; }

		ObjectHandle<SpriteImage> spriteImage;

		public SurrogateSpriteAnimationFrame()
		{
			//need a parameterless constructor for protobuf
		}

		public SurrogateSpriteAnimationFrame(SpriteAnimationFrame spr, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(spr, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((SpriteAnimationFrame)source, serializationContext);
		}

		public void PopulateWithSourceTyped(SpriteAnimationFrame source, StraySerializationContext serializationContext)
		{
			FrameDuration = source.FrameDuration;
			// The image is kept as a handle rather than serialized inline, so the frame points at
			// a SpriteImage that is serialized on its own.
			spriteImage = source.FrameImage;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public SpriteAnimationFrame ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			return new SpriteAnimationFrame(
			    spriteImage,
			    FrameDuration,
			    serializationContext.SystemProvider
			);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(spriteImage);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			// One child: the image handle. It sits at currentIndex + 1, in the same position
			// RetrieveSerializableAtoms gave it.
			totalChildren = 1;
			
			spriteImage = (ObjectHandle<SpriteImage>)thisNode.ValueAtOffset(currentIndex + 1);
		}

		#endregion
	}
}

/*
 * Serializes a SpriteAnimation. Only its name is a protobuf member. The frame-handle list is
 * passed out as a single atom and is read back from the node just after this one.
 * ReconstructSourceTyped can run only after that list has been set, either by
 * PopulateWithSourceTyped or by ReconstructFromAtoms.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateSpriteAnimation : ISerializableTransformTarget<SpriteAnimation>, ISerializableAtom
	{
		[ProtoMember(1)]
		public string AnimationName { get; set; }

		List<ObjectHandle<SpriteAnimationFrame>> animationFrames;

		public SurrogateSpriteAnimation()
		{
			//need a parameterless constructor for protobuf
		}

		public SurrogateSpriteAnimation(SpriteAnimation spr, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(spr, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((SpriteAnimation)source, serializationContext);
		}

		public void PopulateWithSourceTyped(SpriteAnimation source, StraySerializationContext serializationContext)
		{
			AnimationName = source.AnimationName;
			// Assigns the list returned by AnimationFrames directly; this method makes no copy.
			animationFrames = source.AnimationFrames;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public SpriteAnimation ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			return new SpriteAnimation(
			    AnimationName,
			    animationFrames,
			    serializationContext.SystemProvider
			);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(animationFrames);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			// Reports one child, so the caller moves past exactly one node. That node is the frame
			// list that RetrieveSerializableAtoms added.
			animationFrames = (List<ObjectHandle<SpriteAnimationFrame>>)thisNode.ValueAtOffset(currentIndex + 1);
			
		}

		#endregion
	}
}

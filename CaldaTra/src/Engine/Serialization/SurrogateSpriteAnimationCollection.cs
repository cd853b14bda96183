/*
 * Serializes a SpriteAnimationCollection. The default frame dimension is a protobuf member. The
 * name-to-animation dictionary is carried as a single atom that follows this node. After
 * deserialization, ReconstructFromAtoms must restore the dictionary before ReconstructSourceTyped
 * passes it to the new collection together with the system provider from the context.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateSpriteAnimationCollection : ISerializableTransformTarget<SpriteAnimationCollection>, ISerializableAtom
	{
		[ProtoMember(1)]
		public int DefaultAnimationFrameDimensions { get; set; }
		
		Dictionary<string, ObjectHandle<SpriteAnimation>> namesToAnimations;

		/// <summary>
		/// Instances created by protobuf start at 16, so a stream without field 1 reconstructs with
		/// 16. The populating constructor overwrites this with the source's value.
		/// </summary>
		public SurrogateSpriteAnimationCollection()
		{
			//need a parameterless constructor for protobuf
			DefaultAnimationFrameDimensions = 16;
		}

		public SurrogateSpriteAnimationCollection(SpriteAnimationCollection spr, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(spr, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((SpriteAnimationCollection)source, serializationContext);
		}

		public void PopulateWithSourceTyped(SpriteAnimationCollection source, StraySerializationContext serializationContext)
		{
			// This is the source's dictionary object itself; it is not copied here.
			namesToAnimations = source.NamesToSpriteAnimations;
			DefaultAnimationFrameDimensions = source.DefaultAnimationFrameDimensions;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public SpriteAnimationCollection ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			return new SpriteAnimationCollection(namesToAnimations,
			    DefaultAnimationFrameDimensions,
			    serializationContext.SystemProvider);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(namesToAnimations);
		}

		/// <summary>
		/// One child only: the whole dictionary is one atom. It is found at currentIndex + 1,
		/// matching the single Add in RetrieveSerializableAtoms.
		/// </summary>
		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			namesToAnimations = (Dictionary<string, ObjectHandle<SpriteAnimation>>)thisNode.ValueAtOffset(currentIndex + 1);
			
		}

		#endregion
	}
}

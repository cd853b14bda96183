/*
 * Converts a PropertySystem into its next property id, stored in the protobuf contract, and its
 * metadata dictionary, which travels as one atom. ReconstructFromAtoms restores the dictionary and
 * ReconstructSourceTyped then creates a fresh PropertySystem and assigns both values to it.
 */
using ProtoBuf;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogatePropertySystem : ISerializableTransformTarget<PropertySystem>, ISerializableAtom
	{
		/// <summary>
		/// Keyed by string; set by PopulateWithSourceTyped or ReconstructFromAtoms and never a
		/// protobuf member.
		/// </summary>
		private Dictionary<string, PropertyMetadata> allPropertyMetadata;

		[ProtoMember(1)]
		public long NextPropertyId { get; set; }

		public SurrogatePropertySystem()
		{
		}

		public SurrogatePropertySystem(PropertySystem propertySystem, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(propertySystem, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((PropertySystem)source, serializationContext);
		}

		public void PopulateWithSourceTyped(PropertySystem source, StraySerializationContext serializationContext)
		{
			allPropertyMetadata = source.AllPropertyMetadata;
			// The counter is saved as is, so the rebuilt system starts from the same value.
			NextPropertyId = source.NextPropertyId;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public PropertySystem ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			PropertySystem propSystem = new PropertySystem();
			propSystem.AllPropertyMetadata = allPropertyMetadata;
			propSystem.NextPropertyId = NextPropertyId;
			return propSystem;
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			// The dictionary is the one atom after this node, matching what
			// RetrieveSerializableAtoms adds.
			allPropertyMetadata = (Dictionary<string, PropertyMetadata>)thisNode.ValueAtOffset(currentIndex + 1);
		}

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(allPropertyMetadata);
		}
	}
}

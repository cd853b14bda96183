/*
 * Converts a MagicEvent into its method name and optional handler type, both in the protobuf
 * contract, while the target ObjectHandle travels as a single atom. Deserialization restores the
 * target through ReconstructFromAtoms before ReconstructSourceTyped builds a new MagicEvent from
 * the three parts.
 */
using ProtoBuf;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.ExtensionMethods;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateMagicEvent : ISerializableTransformTarget<MagicEvent>, ISerializableAtom
	{
		[ProtoMember(1)]
		public string MethodName { get; set; }

		[ProtoMember(2)]
		public SurrogateTypeFast EventHandlerType { get; set; }

		/// <summary>
		/// Not a protobuf member; it is written and read only through the atom methods.
		/// </summary>
		private ObjectHandle TargetObject;

		public SurrogateMagicEvent()
		{
		}

		public SurrogateMagicEvent(MagicEvent source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped(source, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((MagicEvent)source, serializationContext);
		}

		public void PopulateWithSourceTyped(MagicEvent source, StraySerializationContext serializationContext)
		{
			MethodName = source.MethodName;
			// A missing handler type stays null on both sides rather than being wrapped.
			EventHandlerType = source.EventHandlerType == null ? null : new SurrogateTypeFast(source.EventHandlerType, serializationContext);
			TargetObject = source.TargetObject;
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public MagicEvent ReconstructSourceTyped(StraySerializationContext serializationContext)
		{
			return new MagicEvent(this.TargetObject, MethodName, EventHandlerType == null ? null : EventHandlerType.ReconstructSourceTyped(serializationContext));
		}

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(TargetObject);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			// The target is the atom right after this node's index, the one
			// RetrieveSerializableAtoms added.
			TargetObject = (ObjectHandle)thisNode.ValueAtOffset(currentIndex + 1);
		}
	}
}

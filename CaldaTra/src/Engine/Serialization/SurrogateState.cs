/*
 * Serializes a state-machine State as its id, its concrete runtime type and its property list. The
 * id and the type are protobuf members; the type goes through SurrogateTypeFast. The property list
 * is carried as one atom and restored by ReconstructFromAtoms. ReconstructSourceTyped decodes the
 * type and picks the matching concrete constructor, passing it the id and properties. Any type not
 * listed there throws, so each new State subclass needs a line added.
 */
using System;
using System.Collections.Generic;
using CaldaTra.ExtensionMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateState : ISerializableTransformTarget<State>, ISerializableAtom
	{
		[ProtoMember(1)]
		public uint StateId { get; set; }
		
		[ProtoMember(2)]
		public SurrogateTypeFast StateType { get; set; }
		
		List<EditableEvaluatorWrapper> properties;

		public SurrogateState()
		{
			//need a parameterless constructor for protobuf
		}

		public SurrogateState(State source, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(source, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((State)source, serializationContext);
		}

		public void PopulateWithSourceTyped(State source, StraySerializationContext serializationContext)
		{
			StateId = source.StateId;
			// Records the runtime type rather than State, because reconstruction chooses the
			// concrete class from it.
			StateType = new SurrogateTypeFast(source.GetType(), serializationContext);
			// A new list, so changes to the state's own property list after serialization are not
			// carried over.
			properties = new List<EditableEvaluatorWrapper>(source.Properties);
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public State ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			// Example: a stored type of JumpState makes the JumpState line below return a new
			// JumpState with this StateId and properties. A type outside the seven listed reaches
			// the throw, and the message includes the type name.
			var type = StateType.ReconstructSourceTyped(serializationContext);
			
			if (type == typeof(IdleState)) { return new IdleState(StateId, properties); }
			if (type == typeof(MoveInDirectionState)) { return new MoveInDirectionState(StateId, properties); }
			if (type == typeof(MoveInDirectionOnGroundOnGroundState)) { return new MoveInDirectionOnGroundOnGroundState(StateId, properties); }
			if (type == typeof(JumpState)) { return new JumpState(StateId, properties); }
			if (type == typeof(FallState)) { return new FallState(StateId, properties); }
			if (type == typeof(SpawnState)) { return new SpawnState(StateId, properties); }
			if (type == typeof(SlamState)) { return new SlamState(StateId, properties); }
			
			//was new states added?
			throw new NotImplementedException("No state of type " + type.Name);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			traceResult.Add(properties);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 1;
			
			// One child, the property list, taken as the first entry that ValuesAtOffsets returns.
			object[] children = thisNode.ValuesAtOffsets(1);
			properties = (List<EditableEvaluatorWrapper>)children[0];
		}

		#endregion
	}
}

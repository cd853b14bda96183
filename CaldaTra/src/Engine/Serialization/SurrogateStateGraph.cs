/*
 * Serializes a StateGraph. The id counters and the initial state's id are protobuf members. The
 * list of states and the transitions dictionary are carried as two atoms, states first.
 * ReconstructFromAtoms reads them back in that same order. ReconstructSourceTyped passes
 * everything to the StateGraph constructor, which receives the initial state only as an id.
 */
using System.Collections.Generic;
using CaldaTra.ExtensionMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
	[ProtoContract]
	public class SurrogateStateGraph : ISerializableTransformTarget<StateGraph>, ISerializableAtom
	{
		[ProtoMember(1)]
		public uint NextStateId { get; set; }
		
		[ProtoMember(2)]
		public uint InitialStateId { get; set; }
		
		[ProtoMember(3)]
		public uint NextTransitionId { get; set; }
		
		List<State> states;
		
		Dictionary<uint, List<ConditionToTransitionState>> transitions;

		public SurrogateStateGraph()
		{
			//need a parameterless constructor for protobuf
		}

		public SurrogateStateGraph(StateGraph source, StraySerializationContext serializationContext)
		{
			this.PopulateWithSourceTyped(source, serializationContext);
		}

		public void PopulateWithSource(object source, StraySerializationContext serializationContext)
		{
			PopulateWithSourceTyped((StateGraph)source, serializationContext);
		}

		public void PopulateWithSourceTyped(StateGraph source, StraySerializationContext serializationContext)
		{
			NextStateId = source.NextStateId;
			NextTransitionId = source.NextTransitionId;
			
			// With no initial state, 0 is stored.
			InitialStateId = source.InitialState == null ? 0 : source.InitialState.StateId;
			
			// Both collections are new containers, so later structural changes to the graph are
			// not carried over. The State objects and the transition lists inside them are still
			// the graph's own.
			states = new List<State>(source.AllStates);
			
			transitions = new Dictionary<uint, List<ConditionToTransitionState>>(source.TransitionsByFromState);
		}

		public object ReconstructSource(StraySerializationContext serializationContext)
		{
			return ReconstructSourceTyped(serializationContext);
		}

		public StateGraph ReconstructSourceTyped(StraySerializationContext serializationContext)	
		{
			return new StateGraph(this.NextStateId,
				this.InitialStateId,
				states,
				this.NextTransitionId,
				transitions,
				serializationContext.SystemProvider
			);
		}

		#region ISerializableAtom

		public void RetrieveSerializableAtoms(List<object> traceResult)
		{
			// The order, states then transitions, must match children[0] and children[1] in
			// ReconstructFromAtoms.
			traceResult.Add(states);
			traceResult.Add(transitions);
		}

		public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
		{
			totalChildren = 2;
			
			// Two children; the casts below depend on the order used in RetrieveSerializableAtoms.
			var children = thisNode.ValuesAtOffsets(2);
			
			states = (List<State>)children[0];
			transitions = (Dictionary<uint, List<ConditionToTransitionState>>)children[1];
		}

		#endregion
	}
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProtoBuf;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using CaldaTra.Graphics;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SurrogateStateGraphV2 : ISerializableTransformTarget<StateGraphV2>, ISerializableAtom
    {
        [ProtoMember(1)]
        public uint NextStateId { get; set; }
        [ProtoMember(2)]
        public uint InitialStateId { get; set; }
        [ProtoMember(3)]
        public uint NextTransitionId { get; set; }

        /// <summary>
        /// These three fields carry no ProtoMember, so protobuf skips them; they are only set
        /// through the atom methods below or from a source graph.
        /// </summary>
        private List<StateV2> states;
        private Dictionary<uint, List<ConditionToTransitionStateV2>> transitions;
        private SafeLoadAssetReference<ExecutionGraph> execGraph;

        public SurrogateStateGraphV2() { }

        public SurrogateStateGraphV2(StateGraphV2 source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(source, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((StateGraphV2)source, serializationContext);
        }

        public void PopulateWithSourceTyped(StateGraphV2 source, StraySerializationContext serializationContext)
        {
            NextStateId = source.NextStateId;
            NextTransitionId = source.NextTransitionId;
            execGraph = source.ExecutionGraph;

            // A graph without an initial state is stored as id 0, and that 0 is what the
            // constructor in ReconstructSourceTyped receives.
            InitialStateId = source.InitialState is null ? 0 : source.InitialState.StateId;

            // Builds new collections from the source's so the surrogate keeps its own containers;
            // the StateV2 and transition objects inside are shared with the source.
            states = new(source.AllStates);
            transitions = new(source.TransitionsByFromState);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public StateGraphV2 ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            // The graph is rebuilt from the id counters plus the atom-restored collections, so
            // calling this before population or atom restore passes null collections.
            StateGraphV2 g = new(NextStateId, InitialStateId, execGraph, states, NextTransitionId, transitions, serializationContext.SystemProvider
                );

            return g;
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The order states, transitions, execGraph is a contract with ReconstructFromAtoms,
            // which reads slots 0, 1 and 2 in that order; reordering either side swaps the casts
            // and throws InvalidCastException.
            traceResult.Add(states);
            traceResult.Add(transitions);
            traceResult.Add(execGraph);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Reports three children, matching the three atoms added by RetrieveSerializableAtoms,
            // so the caller can step past them.
            totalChildren = 3;

            object[] data = thisNode.ValuesAtOffsets(3);

            states = (List<StateV2>)data[0];
            transitions = (Dictionary<uint, List<ConditionToTransitionStateV2>>)data[1];
            execGraph = (SafeLoadAssetReference<ExecutionGraph>)data[2];
        }
    }

    [ProtoContract]
    public class SurrogateStateV2 : ISerializableTransformTarget<StateV2>, ISerializableAtom
    {
        [ProtoMember(1)]
        public uint StateId { get; set; }

        [ProtoMember(2)]
        public SurrogateTypeFast StateType { get; set; }

        private SafeLoadAssetReference<ExecutionGraph> execGraph;

        private List<EditableExecNodeOutputWrapper> properties;

        public SurrogateStateV2() { }

        public SurrogateStateV2(StateV2 source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(source, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((StateV2)source, serializationContext);
        }

        public void PopulateWithSourceTyped(StateV2 source, StraySerializationContext serializationContext)
        {
            StateId = source.StateId;
            // The concrete state class is kept as a type id from the context's type resolver
            // rather than a name, so reading needs a resolver with the same mapping.
            StateType = new(source.GetType(), serializationContext);
            execGraph = source.ExecutionGraph;
            properties = new(source.Properties);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public StateV2 ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            // Picks the constructor by exact type match against the five known state classes; for
            // example a saved JumpStateV2 comes back as a new JumpStateV2 with the same StateId,
            // graph reference and properties. A subclass of one of these does not match and falls
            // through.
            Type stateType = StateType.ReconstructSourceTyped(serializationContext);

            ISystemProvider? systems = serializationContext.SystemProvider;

            if (stateType == typeof(IdleStateV2))
            {
                return new IdleStateV2(StateId, execGraph, properties, systems);
            }
            else if (stateType == typeof(JumpStateV2))
            {
                return new JumpStateV2(StateId, execGraph, properties, systems);
            }
            else if (stateType == typeof(SpawnStateV2))
            {
                return new SpawnStateV2(StateId, execGraph, properties, systems);
            }
            else if (stateType == typeof(MoveInDirectionStateV2))
            {
                return new MoveInDirectionStateV2(StateId, execGraph, properties, systems);
            }
            else if (stateType == typeof(MoveInDirectionV2NoGravity))
            {
                return new MoveInDirectionV2NoGravity(StateId, execGraph, properties, systems);
            }

            // Reached for any state type not listed above, so adding a new StateV2 class needs a
            // branch here before graphs holding it can be loaded.
            throw new NotImplementedException("No state of type " + stateType.Name);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // Order execGraph, properties must match slots 0 and 1 read in ReconstructFromAtoms.
            traceResult.Add(execGraph);
            traceResult.Add(properties);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Two children, one per atom handed out by RetrieveSerializableAtoms.
            totalChildren = 2;

            object[] data = thisNode.ValuesAtOffsets(2);

            execGraph = (SafeLoadAssetReference<ExecutionGraph>)data[0];
            properties = (List<EditableExecNodeOutputWrapper>)data[1];
        }
    }
}

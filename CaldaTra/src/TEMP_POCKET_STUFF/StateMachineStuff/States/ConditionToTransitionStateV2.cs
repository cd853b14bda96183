/*
 * A transition whose condition is a boolean output of a node in an execution graph rather than a
 * stored evaluator. RuleGraphLocation picks whether that graph belongs to the current state or to
 * the whole state graph, and the node id and output index pick the value. All six fields are
 * protobuf members with tags 1 to 6.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    [ProtoBuf.ProtoContract]
    public class ConditionToTransitionStateV2
    {
        public const uint UnassignedTransitionId = 0;
        public const uint FirstTransitionId = 1;

        [ProtoBuf.ProtoMember(1)]
        public uint TransitionId { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public uint FromState { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public uint ToState { get; set; }

        [ProtoBuf.ProtoMember(4)]
        public StateMachineExecGraphReferenceLocation RuleGraphLocation { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public uint RuleNodeId { get; set; }
        [ProtoBuf.ProtoMember(6)]
        public uint RuleNodeOutputIndex { get; set; }


        // default for serialization
        public ConditionToTransitionStateV2()
        {
        }

        public ConditionToTransitionStateV2(uint transitionId, uint fromState, uint toState,
            StateMachineExecGraphReferenceLocation ruleGraphLocation, uint ruleNodeId, uint ruleNodeOutputIndex)
        {
            TransitionId = transitionId;
            FromState = fromState;
            ToState = toState;

            RuleGraphLocation = ruleGraphLocation;
            RuleNodeId = ruleNodeId;
            RuleNodeOutputIndex = ruleNodeOutputIndex;
        }

        public bool CheckCondition(StateGraphV2 graph, StateV2 currentState, RootScriptingContext context)
        {
            SafeLoadAssetReference<ExecutionGraph> ruleGraphReference = null;
            // Any other location value leaves the reference null, so the check returns false.
            if (RuleGraphLocation == StateMachineExecGraphReferenceLocation.CurrentState)
            {
                ruleGraphReference = currentState.ExecutionGraph;
            }
            else if (RuleGraphLocation == StateMachineExecGraphReferenceLocation.StateGraph)
            {
                ruleGraphReference = graph.ExecutionGraph;
            }

            // Every failed step falls through to false: no reference, a failed load, an unloaded
            // asset or an unknown node id.
            if(ruleGraphReference != null && !ruleGraphReference.LoadFailed)
            {
                var ruleGraph = ruleGraphReference.ReferencedAsset;
                if(ruleGraph != null && 
                    ruleGraph.AllNodesById.TryGetValue(RuleNodeId, out IExecGraphNode foundNode))
                {
                    // The length check comes first, so the index is never out of range: a node
                    // with 2 outputs and index 2 gives false, and so does an output whose type is
                    // not bool.
                    if (foundNode.META_Outputs.Length > RuleNodeOutputIndex
                        && foundNode.META_Outputs[RuleNodeOutputIndex].Type == typeof(bool))
                    {
                        return foundNode.GetOutputValue<bool>(RuleNodeOutputIndex, context);
                    }
                }
            }

            return false;
        }

        public ConditionToTransitionStateV2 Copy()
        {
            // The copy carries all six values, so it reads the same node output.
            return new(TransitionId, FromState, ToState, RuleGraphLocation, RuleNodeId, RuleNodeOutputIndex);
        }
    }
}

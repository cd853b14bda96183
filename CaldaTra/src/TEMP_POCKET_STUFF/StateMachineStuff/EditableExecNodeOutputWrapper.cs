/*
 * Editor-configurable pointer to one output of a node in an execution graph, taken either from the
 * current state or from the state graph. AssignNode and ClearNode set or drop the target.
 * TryGetNodeOutput resolves the location, graph reference, node id and output index in turn, and
 * reads the value only when the output's type equals EvaluatorType. Name, location, node id, index
 * and the assigned flag go through protobuf, while EvaluatorType is carried through the
 * serializable atoms.
 */
using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    //Wrapper for an expected type of evaluator
    [ProtoContract]
    public class EditableExecNodeOutputWrapper : ISerializableAtom
    {

        [ProtoMember(1)] public string DisplayName { get; set; }
        [ProtoMember(2)] public StateMachineExecGraphReferenceLocation GraphLocation { get; set; }
        [ProtoMember(3)] public uint NodeId { get; set; }
        [ProtoMember(4)] public uint OutputIndex { get; set; }

        /// <summary>
        /// If this is false, outputs are not possible to get from this class with config.
        /// </summary>
        [ProtoMember(5)] public bool IsAssigned { get; set; }

        public Type EvaluatorType { get; set; }


        public EditableExecNodeOutputWrapper()
        {

        }

        public EditableExecNodeOutputWrapper(string displayName, Type evaluatorType)
        {
            this.DisplayName = displayName;
            this.EvaluatorType = evaluatorType;
        }


        /// <summary>
        /// Returns false with default(T) in any of these cases: the wrapper is unassigned, the
        /// chosen reference is null or failed to load, the graph is not loaded, the node id is
        /// absent, or the index or type does not match.
        /// </summary>
        public bool TryGetNodeOutput<T>(StateGraphV2 graph, StateV2 currentState, RootScriptingContext context, out T outputValue)
        {
            if (!this.IsAssigned)
            {
                outputValue = default(T);
                return false;
            }


            SafeLoadAssetReference<ExecutionGraph> execGraphRef = null;
            switch (this.GraphLocation)
            {
                case StateMachineExecGraphReferenceLocation.CurrentState:
                    // currentState is read only for this location, and graph only for the other
                    // one, so the unused argument may be null.
                    execGraphRef = currentState.ExecutionGraph;
                    break;

                case StateMachineExecGraphReferenceLocation.StateGraph:
                    execGraphRef = graph.ExecutionGraph;
                    break;
            }
            if (execGraphRef != null && !execGraphRef.LoadFailed)
            {
                ExecutionGraph execGraph = execGraphRef.ReferencedAsset;

                IExecGraphNode node;
                if (execGraph != null && execGraph.AllNodesById.TryGetValue(this.NodeId, out node))
                {
                    // Type equality is exact, so an output of a derived type is rejected; a node
                    // with two outputs fails the length check for OutputIndex 2.
                    if (node.META_Outputs.Length > this.OutputIndex && node.META_Outputs[this.OutputIndex].Type == this.EvaluatorType)
                    {
                        outputValue = node.GetOutputValue<T>(this.OutputIndex, context);
                        return true;
                    }
                }
            }

            outputValue = default(T);
            return false;

        }

        public void AssignNode(StateMachineExecGraphReferenceLocation graphLocation, uint nodeId, uint outputId)
        {
            this.GraphLocation = graphLocation;
            this.IsAssigned = true;
            this.NodeId = nodeId;
            this.OutputIndex = outputId;
        }

        /// <summary>
        /// GraphLocation is left as it was; IsAssigned being false is enough to make
        /// TryGetNodeOutput fail.
        /// </summary>
        public void ClearNode()
        {
            this.IsAssigned = false;
            this.NodeId = 0;
            this.OutputIndex = 0;
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(this.EvaluatorType);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Matches the single atom added in RetrieveSerializableAtoms.
            totalChildren = 1;

            var values = thisNode.ValuesAtOffsets(1);

            this.EvaluatorType = (Type)values[0];
        }
    }
}

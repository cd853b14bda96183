/*
 * Flattens an ExecutionGraph into protobuf-serializable data and rebuilds it. Wires are stored by
 * node id and slot index rather than as object references, and NextNodeId is kept. The node list
 * is not a ProtoMember: it travels as a separate atom through RetrieveSerializableAtoms and comes
 * back through ReconstructFromAtoms. ReconstructFromAtoms must therefore run before
 * ReconstructSourceTyped, or the graph is built from a null node list.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    //Graph
    [ProtoContract]
    public class SurrogateExecutionGraph : ISerializableTransformTarget<ExecutionGraph>
    {
        // Properties

        public List<IExecGraphNode> AllNodes { get; set; }


        /// <summary>
        /// One record per wired input slot across all nodes; unwired slots produce no record.
        /// </summary>
        [ProtoMember(1)]
        public List<SurrogateExecutionNodeWiredInput> WiredInputs { get; set; }
        /// <summary>
        /// Carried over unchanged so new nodes added after loading keep receiving ids not already
        /// in use.
        /// </summary>
        [ProtoMember(2)]
        public uint NextNodeId { get; set; }





        public SurrogateExecutionGraph() { }
        public SurrogateExecutionGraph(ExecutionGraph graph, StraySerializationContext context) { PopulateWithSourceTyped(graph, context); }


        // ISerializableTransformTarget<ExecutionGraph>

        public void PopulateWithSource(object source, StraySerializationContext serializationContext) { PopulateWithSourceTyped((ExecutionGraph)source, serializationContext); }
        public void PopulateWithSourceTyped(ExecutionGraph source, StraySerializationContext serializationContext)
        {
            // A new list, so later changes to the graph's node list do not alter this one,
            // although both hold the same node objects.
            AllNodes = new List<IExecGraphNode>(source.AllNodes);
            WiredInputs = new List<SurrogateExecutionNodeWiredInput>();
            NextNodeId = source.NextNodeId;

            //Build wire input surrogates
            foreach (IExecGraphNode node in AllNodes)
            {
                List<IExecGraphNodeInput> targetWiredInputs = node.AllWiredInputs;
                // i is a uint to match InputIndex, and it is cast back to int to index the list.
                for (uint i = 0; i < targetWiredInputs.Count; i++)
                {
                    //Add details of each, if wired
                    IExecGraphNodeInput wiredInput = targetWiredInputs[(int)i];
                    // Nodes fill every slot with null until wired, so null entries are skipped and
                    // only real connections are recorded.
                    if (wiredInput != null)
                    {
                        // Example: node 5's input 0 wired to node 2's output 1 is stored as (2, 1,
                        // 5, 0).
                        WiredInputs.Add(
                            new SurrogateExecutionNodeWiredInput
                            (
                                wiredInput.Node.NodeId,
                                wiredInput.OutputIndex,
                                node.NodeId,
                                i
                            )
                        );
                    }
                }
            }
        }

        public object ReconstructSource(StraySerializationContext serializationContext) => ReconstructSourceTyped(serializationContext);
        /// <summary>
        /// Builds the graph with its nodes first, then replays every stored wire through the input
        /// node's SetInput. For the record (2, 1, 5, 0), that call is node 5.SetInput(node 2, 1,
        /// 0).
        /// </summary>
        public ExecutionGraph ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            //Create Graph with all nodes
            ExecutionGraph targetGraph = new ExecutionGraph(AllNodes, NextNodeId, serializationContext.SystemProvider);

            //Connect wires
            if (WiredInputs != null)
            {
                // WiredInputs can be null, for example when no wires were written, so it is
                // checked before looping.
                foreach (SurrogateExecutionNodeWiredInput wiredInput in WiredInputs)
                {
                    //Get pairs
                    uint outputNodeId = wiredInput.OutputNodeId;
                    uint inputNodeId = wiredInput.InputNodeId;

                    //NOTE: They should always exist, but if not, probably deleted from ganme
                    if (targetGraph.AllNodesById.ContainsKey(outputNodeId) && targetGraph.AllNodesById.ContainsKey(inputNodeId))
                    {
                        //Get nodes
                        IExecGraphNode outputNode = targetGraph.AllNodesById[outputNodeId];
                        // A wire whose endpoint id is missing from AllNodesById is dropped rather
                        // than failing the whole load.
                        IExecGraphNode inputNode = targetGraph.AllNodesById[inputNodeId];

                        //Connect nodes
                        inputNode.SetInput(outputNode, wiredInput.OutputIndex, wiredInput.InputIndex);
                    }
                }
            }

            return targetGraph;
        }

        // ISerializableAtom

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            //Add all nodes to the source graph. This is so types are automatically included without knowing anything about the system.
            traceResult.Add(AllNodes);
        }
        /// <summary>
        /// Reads the node list from the atom that directly follows this one.
        /// </summary>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Reports the single child atom consumed, which is the node list.
            totalChildren = 1;

            //Get the nodes from the next node
            AllNodes = (List<IExecGraphNode>)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }

    //Input Reference
    [ProtoContract]
    public class SurrogateExecutionNodeWiredInput
    {
        //Out Node - Connection Source

        [ProtoMember(1)]
        public uint OutputNodeId { get; set; }
        [ProtoMember(2)]
        public uint OutputIndex { get; set; }


        //Input Node - Connection Destination

        [ProtoMember(3)]
        public uint InputNodeId { get; set; }
        [ProtoMember(4)]
        public uint InputIndex { get; set; }





        /// <summary>
        /// Parameterless constructor used by protobuf during deserialization.
        /// </summary>
        public SurrogateExecutionNodeWiredInput() { }
        public SurrogateExecutionNodeWiredInput(uint outputNodeId, uint outputIndex, uint inputNodeId, uint inputIndex)
        {
            //Set to properties
            OutputNodeId = outputNodeId;
            OutputIndex = outputIndex;

            InputNodeId = inputNodeId;
            InputIndex = inputIndex;
        }
    }
}

/*
 * Holds a scripting graph's nodes both as a list and as a lookup keyed by node id, and hands out
 * ids from a running counter. AddNodeTree walks a node's wired inputs depth-first and registers
 * every reachable node that still carries the unassigned id 0. The serialized NodeId doubles as
 * the dictionary key, so ids must stay unique.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    public class ExecutionGraph : ISerializableReferenceAsset,
        ISerializableTransformSource<SurrogateExecutionGraph>
    {
        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider { get; set; }

        public List<IExecGraphNode> AllNodes { get; set; }
        public Dictionary<uint, IExecGraphNode> AllNodesById { get; set; }

        /// <summary>
        /// Starts at 1 because 0 marks a node that has not been registered yet.
        /// </summary>
        public uint NextNodeId { get; set; } = FirstNodeId;

        public const uint UnassignedNodeId = 0;
        public const uint FirstNodeId = 1;

        public ExecutionGraph(ISystemProvider systemProvider)
        {
            this.OriginSystemProvider = systemProvider;
            this.AllNodes = new List<IExecGraphNode>();
            this.AllNodesById = new Dictionary<uint, IExecGraphNode>();
        }

        public ExecutionGraph(List<IExecGraphNode> allNodes,
            uint nextNodeId, ISystemProvider systemProvider)
        {
            this.OriginSystemProvider = systemProvider;
            // The counter is used as given rather than recomputed from the nodes, so it must
            // exceed every existing id; otherwise a later addition would overwrite an existing
            // dictionary entry.
            this.NextNodeId = nextNodeId;
            this.AllNodes = new List<IExecGraphNode>(allNodes);
            this.AllNodesById = new Dictionary<uint, IExecGraphNode>();

            foreach (var node in allNodes)
            {
                // If two nodes share an id, the list keeps both while the dictionary keeps only
                // the later one.
                AllNodesById[node.NodeId] = node;
            }
        }

        public void AddNodeTree(IExecGraphNode toAdd)
        {
            HashSet<IExecGraphNode> traceResult = new HashSet<IExecGraphNode>();
            RecursiveTraceNodes(toAdd, traceResult);

            // Takes all nodes in that trace, and if they're noted being "new" (NodeId == 0)
            // Adds it to AllNodes and AllNodesById with a new NodeId
            // We need the list b/c we're adding to the collection
            List<IExecGraphNode> traceAsList = traceResult.ToList();
            for (int n = 0; n < traceAsList.Count; n++)
            {
                IExecGraphNode cur = traceAsList[n];
                // Example: with NextNodeId at 5 and three unregistered nodes in the trace, they
                // get 5, 6 and 7 in the set's enumeration order, and the counter ends at 8; nodes
                // that already hold an id are skipped.
                if (cur.NodeId == UnassignedNodeId)
                {
                    cur.NodeId = NextNodeId;
                    NextNodeId++;
                    AllNodes.Add(cur);
                    AllNodesById[cur.NodeId] = cur;
                }
            }
        }

        private void RecursiveTraceNodes(IExecGraphNode cur, HashSet<IExecGraphNode> traceResult)
        {
            // The visited check keeps cycles, and nodes shared by several inputs, from being
            // walked more than once.
            if (traceResult.Contains(cur))
                return;

            traceResult.Add(cur);
            for (int i = 0; i < cur.AllWiredInputs.Count; i++)
            {
                var curInput = cur.AllWiredInputs[i];
                // Unwired slots are null and are skipped.
                if (curInput != null)
                {
                    var curInputNode = curInput.Node;
                    RecursiveTraceNodes(curInputNode, traceResult);
                }
            }
        }

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void HandleAssetUnloaded()
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
        }

        public SurrogateExecutionGraph TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateExecutionGraph(this, serializationContext);
        }

        /// <summary>
        /// Forwards to the typed builder for callers that only know the untyped serialization
        /// interface.
        /// </summary>
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
    }
}

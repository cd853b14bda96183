/*
 * Links an input to one output of another node and fetches that output, typed as T, each time it
 * is asked.
 */
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    public class ExecGraphNodeInput<T> : IExecGraphNodeInput<T>
    {
        public IExecGraphNode Node { get; private set; }
        public Type OutputType => typeof(T);
        public uint OutputIndex { get; private set; } = 0;

        public ExecGraphNodeInput(IExecGraphNode node, uint index)
        {
            // Indexing META_Outputs makes an output index beyond the node's declared outputs throw
            // here, when the link is wired, rather than later during evaluation.
            var output = node.META_Outputs[index];

            this.Node = node;
            this.OutputIndex = index;
        }
        public T GetValue(RootScriptingContext context)
            => Node.GetOutputValue<T>(OutputIndex, context);
    }
}

using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.Evaluators.CompositeComplexEvaluators
{
    /// <summary>
    /// A float operation that takes a single operand.
    /// </summary>
    public enum FloatOperationsSingle
    {
        Absolute,
        /// <summary>
        /// Another name for Absolute.
        /// </summary>
        Abs = Absolute
    }
}

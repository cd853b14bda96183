/*
 * Two boolean comparison kinds; Equals is 0, so it is the default value.
 */
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.Evaluators
{
    public enum BoolComparisonOperation
    {
        Equals,        // ==
        NotEquals,   // !=
    }
}

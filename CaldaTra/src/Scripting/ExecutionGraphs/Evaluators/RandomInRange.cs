using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Structures;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
}

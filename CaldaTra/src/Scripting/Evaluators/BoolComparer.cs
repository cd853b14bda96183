using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.Evaluators
{
}

/*
 * Operation and axis choices for Vector3 evaluation; Distance is the only operation, and X, Y and
 * Z are 0, 1 and 2.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Platform;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.Evaluators
{
    public enum Vector3Operations
    {
        Distance,
    }

    public enum Vector3Axis
    {
        X,
        Y,
        Z
    }
}

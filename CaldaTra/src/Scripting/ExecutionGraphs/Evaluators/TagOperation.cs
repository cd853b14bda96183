/*
 * Tag test kinds: IsEmpty is 0 and so the default, and HasTag is 1.
 */
using CaldaTra.Engine.Entities;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    public enum TagOperation
    {
        IsEmpty,
        HasTag,
    }
}

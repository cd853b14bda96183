/*
 * A script node variable definition that consists only of a settable name.
 */
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting
{
    public interface INodeVariableDefinition
    {
        string Name { get; set; }
    }
}

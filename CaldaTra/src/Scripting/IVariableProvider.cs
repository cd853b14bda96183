/*
 * Supplies a variable's value, untyped through GetValue and typed through GetValueTyped.
 */
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting
{
    public interface IVariableProvider
    {
        object GetValue();
    }

    public interface IVariableProvider<T> : IVariableProvider
    {
        T GetValueTyped();
    }
}

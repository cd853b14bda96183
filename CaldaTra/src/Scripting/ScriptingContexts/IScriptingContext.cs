/*
 * Named value store for scripts, read and written by name with a type argument.
 */
namespace CaldaTra.Scripting.ScriptingContexts
{
    public interface IScriptingContext
    {
        T Value<T>(string valueName);
        void SetValue<T>(string valueName, T toSet);
    }
}

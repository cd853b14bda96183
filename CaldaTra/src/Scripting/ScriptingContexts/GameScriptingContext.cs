using System.Collections.Generic;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Scripting.ScriptingContexts
{
    /// <summary>
    /// Scripting context for values about the running game rather than one entity or state.
    /// </summary>
    public class GameScriptingContext : IScriptingContext
    {
        private Dictionary<string, object> values;

        /// <summary>
        /// Systems are reached through the root context, so the provider is not kept here.
        /// </summary>
        public GameScriptingContext(ISystemProvider systemProvider)
        {
            values = new Dictionary<string, object>();
        }

        /// <summary>
        /// A name never set, or set with a value of another type, reads as default(T).
        /// </summary>
        public T Value<T>(string valueName)
        {
            if (values.TryGetValue(valueName, out object value) && value is T typedValue)
            {
                return typedValue;
            }
            return default(T);
        }

        public void SetValue<T>(string valueName, T toSet)
        {
            values[valueName] = toSet;
        }
    }
}

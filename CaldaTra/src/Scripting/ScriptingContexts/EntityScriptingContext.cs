using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Scripting.ScriptingContexts
{
    /// <summary>
    /// Scripting context of the entity a script runs for; the owner sets Entity before any state
    /// or node reads it.
    /// </summary>
    public class EntityScriptingContext : IScriptingContext
    {
        public EntityBase Entity { get; set; }

        private Dictionary<string, object> values;

        /// <summary>
        /// Systems are reached through the root context, so the provider is not kept here.
        /// </summary>
        public EntityScriptingContext(ISystemProvider systemProvider)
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

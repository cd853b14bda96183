using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.Scripting.ScriptingContexts
{
    /// <summary>
    /// Scripting context of one state machine: time in the current state, where the entity stood
    /// when the state was entered, the state's behaviours and values a state keeps between its
    /// enter and exit.
    /// </summary>
    public class StateMachineScriptingContext : IScriptingContext
    {
        public float CurrentStateDurationInSeconds { get; set; }

        public Vector3 StateInitialPosition { get; set; }

        /// <summary>
        /// The behaviour being run at the moment, set by the state as it runs each one.
        /// </summary>
        public Behavior CurrentBehavior { get; set; }

        public Dictionary<Behavior.Group, List<Behavior>> Behaviors { get; private set; }

        private Dictionary<string, object> values;

        /// <summary>
        /// Systems are reached through the root context, so the provider is not kept here.
        /// </summary>
        public StateMachineScriptingContext(ISystemProvider systemProvider)
        {
            Behaviors = new Dictionary<Behavior.Group, List<Behavior>>();
            values = new Dictionary<string, object>();
        }

        /// <summary>
        /// Called by the state machine between the old state's exit and the new state's enter, so
        /// the new state starts with no time, position, behaviours or values from the old one.
        /// </summary>
        public void ResetForNewState()
        {
            CurrentStateDurationInSeconds = 0.0f;
            StateInitialPosition = Vector3.Zero;
            CurrentBehavior = null;
            Behaviors.Clear();
            values.Clear();
        }

        /// <summary>
        /// The name of a member of this context (e.g. CurrentStateDurationInSeconds, which the
        /// conditions read by name) reads that member. Any other name never set, or set with a value
        /// of another type, reads as default(T).
        /// </summary>
        public T Value<T>(string valueName)
        {
            PropertyInfo member = GetType().GetProperty(valueName);
            if (member != null && member.GetValue(this) is T memberValue)
            {
                return memberValue;
            }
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

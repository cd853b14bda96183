using System;
using System.Collections.Generic;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Scripting.ScriptingContexts
{
    /// <summary>
    /// The context every evaluator, execution graph node and state reads from. It carries the
    /// system provider and holds the specific scripting contexts (entity, game, state machine),
    /// one per type, so each owner (e.g. a state machine) keeps its own values apart from others.
    /// </summary>
    public class RootScriptingContext
    {
        /// <summary>
        /// The provider the owner was created with; evaluators reach engine systems through it.
        /// </summary>
        public ISystemProvider SystemProvider { get; private set; }

        /// <summary>
        /// Registered contexts keyed by their concrete type.
        /// </summary>
        public Dictionary<Type, IScriptingContext> RegisteredContexts { get; private set; }

        public RootScriptingContext(ISystemProvider systemProvider)
        {
            SystemProvider = systemProvider;
            RegisteredContexts = new Dictionary<Type, IScriptingContext>();
        }

        /// <summary>
        /// Registers a context under its concrete type. A second context of the same type replaces
        /// the first.
        /// </summary>
        public void AddContext(IScriptingContext context)
        {
            RegisteredContexts[context.GetType()] = context;
        }

        /// <summary>
        /// Returns the registered context of the given type; throws KeyNotFoundException when no
        /// context of that type was added.
        /// </summary>
        public IScriptingContext Context(Type contextType)
        {
            if (!RegisteredContexts.TryGetValue(contextType, out IScriptingContext context))
            {
                throw new KeyNotFoundException($"No scripting context of type {contextType.Name} is registered.");
            }
            return context;
        }

        /// <summary>
        /// Typed form of Context(Type).
        /// </summary>
        public T Context<T>() where T : IScriptingContext
        {
            return (T)Context(typeof(T));
        }
    }
}

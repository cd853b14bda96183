using CaldaTra.Engine.Entities;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    // assume the animation bit still works...so the state isn't responsible for changing animations per se, just
    // some actions might require a temporary change in animation
    public abstract class SubState : CompiledScriptBaseState
    {
        protected State ParentState;

        // possible if there's a reason to track current action in local context
        public Actions Action;

        private float actionAnimationTimePassed = 0f;
        private bool actionAnimation = false;

        /// <summary>
        /// The entity this sub-state acts for; its actions are built with it.
        /// </summary>
        protected EntityBase EntityHandle;

        public SubState(EntityBase entityHandle)
        {
            EntityHandle = entityHandle;
        }

        /// <summary>
        /// The directional animation names are taken for the callers' sake only: as said above, the
        /// state does not change animations itself.
        /// </summary>
        public SubState(EntityBase entityHandle, string rightAnimation, string leftAnimation, string upAnimation, string downAnimation) : this(entityHandle)
        {
        }
    }
}

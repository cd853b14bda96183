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

        public SubState(EntityBase entityHandle)
        {

        }
    }
}

/*
 * Condition set up with an entity type to look for, the state it leads to and a direction.
 * CheckCondition hands off to the private CheckForObjectHandle helper, which returns false, so the
 * input has no effect on the result.
 */
using System;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class CollisionCondition : Condition
    {
        public bool hasCollided = false;
        State StateIWillBeIn { get; set; }

        Type EntityToCheckFor { get; set; }

        /// <summary>
        /// Kept exactly as passed in; no normalisation is applied to the vector.
        /// </summary>
        Vector2 Direction { get; set; }

        public CollisionCondition(Type entityToCheckFor, State stateIWillBeIn, Vector2 direction)
        {
            EntityToCheckFor = entityToCheckFor;
            StateIWillBeIn = stateIWillBeIn;
            Direction = direction;
        }

        public CollisionCondition(Type entityToCheckFor, State stateIWillBeIn, Vector2 direction,
            KnockBackBehavior associatedBehavior)
        {
            EntityToCheckFor = entityToCheckFor;
            StateIWillBeIn = stateIWillBeIn;
            Direction = direction;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            // The input system is not passed on, so the answer is the same whatever the input
            // state.
            return CheckForObjectHandle();
        }

        bool CheckForObjectHandle()
        {
            return false;
        }
    }
}

/*
 * Condition built from a state and a behavior type given at construction; its check reads neither
 * stored value nor the input, and returns false.
 */
using System;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class BehaviorCondition : Condition
    {
        State StateIAmIn { get; set; }
        /// <summary>
        /// Held as a plain System.Type, so any type is accepted; nothing here requires it to derive
        /// from Behavior.
        /// </summary>
        Type BehaviorCheck { get; set; }

        public BehaviorCondition(State stateIAmIn, Type behavior)
        {
            StateIAmIn = stateIAmIn;
            BehaviorCheck = behavior;
        }

        public override bool CheckCondition(IInputSystem Input)
        {

            return false;
        }
    }
}

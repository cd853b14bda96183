/*
 * Holds a contact direction, a starting position and a knock-back amount for a compiled-script
 * state; the constructor takes an entity handle but assigns nothing.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates
{
    public class StaggerState : CompiledScriptBaseState
    {
        public Vector2 ContactDirection = new Vector2(0, 0);
        Vector2 startingPosition;
        public float knockBack;

        public StaggerState(EntityBase entityHandle)
        {
        }
    }
}

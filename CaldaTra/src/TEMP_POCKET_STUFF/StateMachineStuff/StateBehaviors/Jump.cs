/*
 * Starts a jump by calling MovementAir.JumpStart with the stored maximum jump height each time the
 * behavior runs; the direction, DeltaTime and input arguments are not used.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    internal class Jump : Behavior
    {
        private float MaxJumpHeight
        {
            get; set;
        }

        public Jump(float maxJumpHeight)
        {
            MaxJumpHeight = maxJumpHeight;
            // Sets the inherited Direction to towards-object mode.
            Direction = new MonsterDirection(MonsterDirection.AI.TowardsObject);
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            MovementAir.JumpStart(EntityHandle, MaxJumpHeight);
        }
    }
}

/*
 * Moves an entity along the ground in whatever direction the caller supplies, using
 * Movement.MoveGround with the stored maximum speed and acceleration.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class MoveToObject : Behavior
    {
        private float MaxAggroSpeed
        {
            get; set;
        }

        private float Acceleration
        {
            get; set;
        }

        public MoveToObject(float maxSpeed, float acceleration)
        {
            MaxAggroSpeed = maxSpeed;
            Acceleration = acceleration;
            Direction = new MonsterDirection(MonsterDirection.AI.TowardsObject);
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            // Direction here is the parameter, which hides the inherited member; a constant 1
            // takes the place of DeltaTime, and input is passed as null.
            Movement.MoveGround(EntityHandle, MaxAggroSpeed, Acceleration, Direction, 1, null);
        }
    }
}

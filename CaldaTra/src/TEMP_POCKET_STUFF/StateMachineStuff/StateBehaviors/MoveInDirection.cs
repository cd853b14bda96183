/*
 * Drives an entity along the ground in a fixed direction chosen at construction, calling
 * Movement.MoveGround with the stored maximum speed and acceleration.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class MoveInDirection : Behavior
    {
        private Vector2 CardinalDirection
        {
            get; set;
        }

        private float MaxAggroSpeed
        {
            get; set;
        }

        private float Acceleration
        {
            get; set;
        }

        public MoveInDirection(float maxSpeed, float acceleration, Vector2 cardinalDirection)
        {
            MaxAggroSpeed = maxSpeed;
            Acceleration = acceleration;
            // Sets the inherited Direction to cardinal mode.
            Direction = new MonsterDirection(MonsterDirection.AI.Cardinal);
            CardinalDirection = cardinalDirection;
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            // A constant 1 is passed where GroundMovement passes the frame's DeltaTime, and the
            // Direction argument is ignored in favor of CardinalDirection.
            Movement.MoveGround(EntityHandle, MaxAggroSpeed, Acceleration, CardinalDirection, 1, input);
        }
    }
}

/*
 * Moves an entity in a fixed direction through Movement.MoveNoGravity, using the stored maximum
 * speed and acceleration; unlike the ground variants, no time value is passed.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class MoveInDirectionNoGravity : Behavior
    {
        private Vector2 MoveDirection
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

        public MoveInDirectionNoGravity(float maxSpeed, float acceleration, Vector2 cardinalDirection)
        {
            MaxAggroSpeed = maxSpeed;
            Acceleration = acceleration;
            // Sets the inherited Direction to cardinal mode, while the movement itself uses
            // MoveDirection.
            Direction = new MonsterDirection(MonsterDirection.AI.Cardinal);
            MoveDirection = cardinalDirection;
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            // The Direction parameter shadows the inherited Direction member here and is not used.
            Movement.MoveNoGravity(EntityHandle, MaxAggroSpeed, Acceleration, MoveDirection, input);
        }
    }
}

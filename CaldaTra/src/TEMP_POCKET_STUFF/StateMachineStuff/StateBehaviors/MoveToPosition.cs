/*
 * Moves an entity along the ground in the caller's direction and sets AtPosition once the entity
 * comes within 0.05 units of the inherited Direction's DesiredPosition.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    internal class MoveToPosition : Behavior
    {
        private float MaxAggroSpeed
        {
            get; set;
        }

        private float Acceleration
        {
            get; set;
        }
        /// <summary>
        /// Only ever set to true in this class; nothing here clears it.
        /// </summary>
        public bool AtPosition;

        Vector2 thisMonstersPosition = new Vector2(0, 0);

        public MoveToPosition(float maxSpeed, float acceleration)
        {
            MaxAggroSpeed = maxSpeed;
            Acceleration = acceleration;
            Direction = new MonsterDirection(MonsterDirection.AI.TowardsPosition);
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 direction, IInputSystem input = null)
        {
            thisMonstersPosition = Distance.getPosition(EntityHandle.Transform);

            // Direction is the inherited member here, because the parameter is lowercase; the
            // check runs before the move, so the entity still moves on the frame that AtPosition
            // is set.
            if (Vector2.Distance(thisMonstersPosition, Direction.DesiredPosition) < 0.05)
            {
                AtPosition = true;
            }

            Movement.MoveGround(EntityHandle, MaxAggroSpeed, Acceleration, direction, 1, null);
        }
    }
}

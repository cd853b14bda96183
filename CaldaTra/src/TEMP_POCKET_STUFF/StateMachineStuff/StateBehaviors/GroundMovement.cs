/*
 * Moves a character along the ground on each call by passing the stored maximum velocity,
 * acceleration and direction to Movement.MoveGround, together with the frame's DeltaTime and the
 * input system.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    /// <summary>
    /// Behavior designed to be used for a character only.
    /// Easy to apply behavior.
    /// Eventually this should be much more customnizable.
    /// </summary>
    internal class GroundMovement : Behavior
    {
        private float MaxVelocity
        {
            get; set;
        }

        private float Acceleration
        {
            get; set;
        }

        /// <summary>
        /// Fixed at construction and used instead of the Direction argument that DoBehavior
        /// receives, so the caller's direction has no effect here.
        /// </summary>
        private Vector2 MovingDirection
        {
            get; set;
        }
       
        public GroundMovement(float maxVelocity, float acceleration, Vector2 direction)
        {
            MaxVelocity = maxVelocity;
            Acceleration = acceleration;
            MovingDirection = direction;
        }


        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            Movement.MoveGround(EntityHandle, MaxVelocity, Acceleration, MovingDirection, DeltaTime, input);
        }
        
    }
}

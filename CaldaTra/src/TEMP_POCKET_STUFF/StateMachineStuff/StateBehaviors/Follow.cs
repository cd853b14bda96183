/*
 * A behavior that drives ground movement for its entity. Each DoBehavior call records the entity's
 * position, then passes the given direction, max speed and acceleration to Movement.MoveGround.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class Follow : Behavior
    {
        private CTransform PlayerTransform { get; set; }
        private Vector2 thisMonstersPosition = new Vector2(0, 0);
        private float MaxAggroSpeed { get; set; }
        private float Acceleration { get; set; }

        public Follow(EntityBase entityHandle, CTransform playerTransform, float maxSpeed, float acceleration) : base(entityHandle)
        {
            PlayerTransform = playerTransform;
            MaxAggroSpeed = maxSpeed;
            Acceleration = acceleration;
        }


        public override void DoBehavior(float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            thisMonstersPosition = Distance.getPosition(EntityHandle.Transform);
            
            // The movement direction comes entirely from the caller's Direction argument. The 1
            // and null arguments are passed as given.
            CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods.Movement.MoveGround(EntityHandle, MaxAggroSpeed, Acceleration, Direction, DeltaTime, 1, null);
        }
    }
}

/*
 * Runs one frame of airborne movement by passing the entity, the stored air control booster and
 * maximum speed, the caller's direction and the frame's DeltaTime to MovementAir.Falling.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    internal class Falling : Behavior
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged to MovementAir.Falling on every call.
        /// </summary>
        private float AirControlBooster
        {
            get; set;
        }

        private float MaxSpeed
        {
            get; set;
        }

        public Falling(float airControlBooster, float maxSpeed) 
        {
            AirControlBooster = airControlBooster;
            MaxSpeed = maxSpeed;
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            MovementAir.Falling(EntityHandle, AirControlBooster, MaxSpeed, Direction, DeltaTime);
        }
    }
}

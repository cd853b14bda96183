using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
            /// <summary>
        ///  Behavior designed to be used for a character only.
        ///  Easy to apply behavior.
        ///  Eventually this should be much more customnizable.
        /// </summary>
    class Dash : Behavior
    {
        float DashDistance
        {
            get; set;
        }

        public Dash(float dashDistance)
        {
            DashDistance = dashDistance;
        }

        /// <summary>
        /// A DeltaTime of exactly 0 signals the first call and starts the dash; every later call
        /// only continues it, so callers must pass 0 once.
        /// </summary>
        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input)
        {
            if(DeltaTime == 0)
            {
                Dashing.Start(EntityHandle, Direction, DashDistance);
            }
            else
            {
                Dashing.Continue(EntityHandle);
            }
        }
    }
}

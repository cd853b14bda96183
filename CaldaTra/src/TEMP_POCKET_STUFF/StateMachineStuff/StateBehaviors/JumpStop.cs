/*
 * Cuts a rising jump short through MovementAir.JumpStop, but only when an input system is present,
 * the rigid body's Y velocity is above zero and the mapped button has just been released.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    internal class JumpStop : Behavior
    {
        public JumpStop() { }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Microsoft.Xna.Framework.Vector2 Direction, IInputSystem input)
        {
            if (input != null
                && EntityHandle.GetComponent<CRigidBody>().Ref.Velocity.Y > 0 && input.Mapping.GetButton("PGDA").Released())
            {
                MovementAir.JumpStop(EntityHandle);
            }
        }
    }
}

/*
 * Behavior that pushes its entity downward by lowering the rigid-body Y velocity by FallBooster
 * per second, scaled by the frame time. X velocity is set to zero on each call and Z is kept.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class Slam : Behavior
    {
        float FallBooster { get; set; }

        public Slam(float fallBooster)
        {
            FallBooster = fallBooster;
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            Vector3 TempFallBooster = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
            Vector3 NewVelocity;

            // Example: a Y velocity of -2 with a FallBooster of 10 and a DeltaTime of 0.1 becomes
            // -3; multiplying by DeltaTime keeps the boost per second the same at any frame rate.
            NewVelocity = new Vector3(0, TempFallBooster.Y - FallBooster * DeltaTime, TempFallBooster.Z);
            EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(NewVelocity.X, NewVelocity.Y, NewVelocity.Z);
        }
    }
}

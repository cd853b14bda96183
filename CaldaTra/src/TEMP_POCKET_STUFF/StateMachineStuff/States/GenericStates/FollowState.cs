/*
 * A state with left and right animations only, which adds one Follow behavior to BehaviorUpdate,
 * configured with the player transform, the max aggro speed and the acceleration.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class FollowState : State
    {
        public FollowState(EntityBase entityHandle, string rightAnimation, string leftAnimation, CTransform playerRef, float maxAggroSpeed, float acceleration) : base(entityHandle, rightAnimation, leftAnimation, "", "")
        {
            Follow followBehavior = new Follow(entityHandle, playerRef, maxAggroSpeed, acceleration);
            BehaviorUpdate.Add(followBehavior);
        }

        public override void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // Looks up a StatePlayer component on the collided entity. A match needs a non-null
            // handle whose reference is valid.
            ObjectHandle<StatePlayer> player = e.CollidedEntity.GetComponent<StatePlayer>();
            if (player != null && player.ReferenceIsValid)
            {
            }
        }
    }
}

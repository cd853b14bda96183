/*
 * A state that adds one Wander behavior to BehaviorUpdate and passes itself as the state the
 * patrol works with. Left and right animations are set; up and down are empty strings.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates
{
    public class WanderState : State
    {
        public WanderState(EntityBase entityHandle, string rightAnimation, string leftAnimation) : base(entityHandle, rightAnimation, leftAnimation, "", "")
        {
            // Without a distance argument, the wander distance is 1.
            Wander wander = new Wander(entityHandle, 1, this);
            BehaviorUpdate.Add(wander);
        }

        public WanderState(EntityBase entityHandle, string rightAnimation, string leftAnimation, float WanderDistance) : base(entityHandle, rightAnimation, leftAnimation, "", "")
        {
            Wander wander = new Wander(entityHandle, WanderDistance, this);
            BehaviorUpdate.Add(wander);
        }

        public override void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // The collision handler checks the other entity for a valid StatePlayer component, the
            // same way FollowState does.
            ObjectHandle<StatePlayer> player = e.CollidedEntity.GetComponent<StatePlayer>();
            if (player != null && player.ReferenceIsValid)
            {
            }
        }
    }
}

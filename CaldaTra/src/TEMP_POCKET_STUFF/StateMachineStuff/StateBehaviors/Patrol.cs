/*
 * Behavior that moves its entity by delegating every update to its own MonsterPatrolState. The
 * direction returned by patrol.Start is stored and fed back in on the next call, so the walking
 * direction carries over between frames, starting at (1,0).
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Properties;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    class Patrol : Behavior
    {
        float WanderDistance { get; set; }

        State CurrentState { get; set; }

        Vector2 WanderDirection = new Vector2(1, 0);

        /// <summary>
        /// Each Patrol instance owns a separate MonsterPatrolState, so two instances never share
        /// patrol progress.
        /// </summary>
        MonsterPatrolState patrol = new MonsterPatrolState();

        public Patrol(float distance, State currentState)
        {
            WanderDistance = distance;
            CurrentState = currentState;
        }
        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            // WanderDistance fills two arguments; the Direction and input parameters of this
            // method are not used.
            WanderDirection = patrol.Start(EntityHandle, WanderDirection, 1, WanderDistance, WanderDistance, CurrentState, false,false, false);
        }
    }
}

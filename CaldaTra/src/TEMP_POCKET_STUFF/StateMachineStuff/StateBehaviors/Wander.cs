/*
 * A behavior that hands each frame to a MonsterPatrolState. It feeds back the direction returned
 * last time, so the patrol keeps its heading between calls.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    internal class Wander : Behavior
    {
        /// <summary>
        /// Starts moving right at (1, 0); each patrol result overwrites this.
        /// </summary>
        private Vector2 WanderDirection = new Vector2(1, 0);

        private float WanderDistance { get; set; }
        private State CurrentState { get; set; }
        MonsterPatrolState patrol = new MonsterPatrolState();


        public Wander(EntityBase entityHandle, float distance, State currentState) : base(entityHandle)
        {
            WanderDistance = distance;
            CurrentState = currentState;
        }

        public override void DoBehavior(float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
             // WanderDistance is passed for both distance parameters.
             WanderDirection = patrol.Start(EntityHandle, WanderDirection, 1, WanderDistance, WanderDistance, CurrentState);
        }
    }
}

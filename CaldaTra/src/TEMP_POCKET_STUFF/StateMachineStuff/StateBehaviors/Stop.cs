/*
 * Behavior that halts its entity by calling Movement.Stop on every update; the constructor sets
 * the inherited Direction to a MonsterDirection with AI.Continue.
 */
using CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    class Stop : Behavior
    {
        public Stop()
        {

            Direction = new MonsterDirection(MonsterDirection.AI.Continue);
        }
        /// <summary>
        /// Time, direction and input arguments are all ignored; only the entity is passed on.
        /// </summary>
        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input)
        {
            Movement.Stop(EntityHandle);
        }
    }
}

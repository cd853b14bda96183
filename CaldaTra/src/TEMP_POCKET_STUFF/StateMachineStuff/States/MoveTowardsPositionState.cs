/*
 * Moves an entity around a loop of target positions. On entry it builds a MoveToPosition behavior
 * from the max speed and acceleration properties and registers it in the Update group. On each
 * update it checks whether that behavior has arrived, steps to the next entry of DesiredPositions
 * (wrapping to the first after the last), and gives the chosen position to the behavior. OnEnter
 * must run before OnUpdate, because OnUpdate reads the Move field that OnEnter creates.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    public class MoveTowardsPositionState : CompiledScriptBaseState
    {
        public const string PropertyNameMoveTowardsPositionStateMaxSpeed = "MoveTowardsPositionState Max Speed";
        private Property<float> maxSpeedMoveTowardsPositionState;
        public const string PropertyNameMoveTowardsPositionStateAcceleration = "MoveTowardsPositionState Acceleration";
        private Property<float> accelerationMoveTowardsPositionState;

        public const string PropertyBagNameMoveTowardsPositionStateRightAnimation = "MoveTowardsPositionState Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> moveTowardsPositionStateRightAnimationProperty;

        public const string PropertyBagNameMoveTowardsPositionStateLeftAnimation = "MoveTowardsPositionState Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> moveTowardsPositionStateLeftAnimationProperty;

        public List<Vector2> DesiredPositions { get; set; }

        /// <summary>
        /// Index of the target being pursued in DesiredPositions; with three positions it runs 0,
        /// 1, 2, 0, 1 and so on.
        /// </summary>
        private int currentDesiredPosition = 0;
        private MoveToPosition Move;

        public MoveTowardsPositionState(EntityBase entityHandle)
        {
            
        }

        public override void OnEnter(RootScriptingContext context)
        {
            base.OnEnter(context);

            Move = new MoveToPosition(maxSpeedMoveTowardsPositionState.Value, accelerationMoveTowardsPositionState.Value);
            AddBehavior(Behavior.Group.Update, Move, context);
        }

        public override void OnUpdate(RootScriptingContext context)
        {
            base.OnUpdate(context);

            GetCurrentDesiredPosition();
            // DesiredPositions needs at least one entry here, because index 0 is read even when
            // nothing has been reached yet.
            Move.Direction.DesiredPosition = DesiredPositions[currentDesiredPosition];
        }

        private void GetCurrentDesiredPosition()
        {
            if (Move.AtPosition)
            {
                // Advances while a later entry exists; at the last entry it wraps to 0, so a
                // one-entry list keeps targeting the same point.
                if ((currentDesiredPosition) < (DesiredPositions.Count - 1))
                {
                    currentDesiredPosition++;
                }
                else
                {
                    currentDesiredPosition = 0;
                }
                // The flag is cleared after a single step so the same arrival is not counted again
                // on the next update.
                Move.AtPosition = false;
            }
        }
    }
}

/*
 * Runs a per-entity patrol state machine that is meant to be called once per frame and keeps its
 * anchor and phase flags between calls. patrolStart and Start share the same logic. patrolStart
 * reads and writes the direction through an engine Property, while Start takes the direction by
 * value and returns it. Each call measures the distance from an anchor position and reverses
 * direction at the right or left limit. The anchor is reset at each turn, and the other side
 * begins once the same distance has been covered back. patrolHasHitAWall cuts a leg short, and the
 * call ends by writing the rigid body's velocity.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.TEMP_POCKET_STUFF.MonsterPatrol
{
    public class MonsterPatrolState
    {
        /// <summary>
        /// The starting direction is chosen only on the first call, from that call's
        /// directionFlipped and isPatrollingOnY.
        /// </summary>
        bool hasCheckedStartingDirection;

        /// <summary>
        /// Scaled distance covered when the wall was reported; it is used as the length of the
        /// return leg instead of the patrol limit.
        /// </summary>
        float distanceFromTheWall;
        /// <summary>
        /// Selects which limit applies: true uses patrolDistanceToTheRight, false uses
        /// patrolDistanceToTheLeft. On the Y axis, true means the unflipped (0, 1) start.
        /// </summary>
        bool isPatrollingRight = true;
        /// <summary>
        /// Anchor for distance measurement; setting hasStartPosition to false makes the next call
        /// re-anchor at the entity's current position.
        /// </summary>
        Vector2 startingPosition;
        Vector2 currentPosition;
        bool hasStartPosition = false;

        /// <summary>
        /// True during the leg that heads back after a turn; it is cleared when that leg has
        /// covered its length.
        /// </summary>
        public bool isReturningToStartingPoint;
        bool isReturningFromAWall;
        /// <summary>
        /// Kept from the last call so patrolHasHitAWall can read how far the entity had gone.
        /// </summary>
        float distance;
        bool isPatrollingOnYAxis;
        Vector2 direction = new Vector2(1, 0);
        /// <summary>
        /// Call once per frame. Patrol limits are in position units, and both they and positions
        /// are scaled by 100 before comparing, so the units cancel.
        /// </summary>
        public void patrolStart(EntityBase EntityHandle, Property<Vector2> CurrentDirection, float monsterBaseVelocity, float patrolDistanceToTheRight, float patrolDistanceToTheLeft, bool directionFlipped = false, bool iAmAFlyingMonster = false, bool isPatrollingOnY = false)
        {
            CRigidBody rigidBody = EntityHandle.GetComponent<CRigidBody>().Ref;
            // Once set, the flag never clears; it must be set before the direction check below so
            // that a first call with isPatrollingOnY picks a vertical direction.
            if (isPatrollingOnY)
            {
                isPatrollingOnYAxis = true;

            }

            if (!hasCheckedStartingDirection)
            {
                // Overwrites whatever direction the property held on the first call.
                hasCheckedStartingDirectionFunction(directionFlipped, CurrentDirection.Value);
                CurrentDirection.Value = direction;
            }

            if (!hasStartPosition)
            {
                startingPosition = getPosition(EntityHandle);
                hasStartPosition = true;
            }

            currentPosition = getPosition(EntityHandle);
            Vector2 distanceVector = new Vector2(startingPosition.X - currentPosition.X, startingPosition.Y - currentPosition.Y);

            // Euclidean distance in scaled units. An anchor at (0, 0) and a current position of
            // (300, 400), which is (3, 4) unscaled, give 500.
            distance = (float)Math.Sqrt((distanceVector.X * distanceVector.X) + (distanceVector.Y * distanceVector.Y));

            if (!isReturningToStartingPoint && !isReturningFromAWall)
            {

                // Example: with patrolDistanceToTheRight 3, the turn happens once the entity is
                // more than 300 scaled units (3 position units) from the anchor. The second check
                // below requires !isReturningToStartingPoint, so it cannot also fire in the same
                // call.
                if (isPatrollingRight && !isReturningToStartingPoint && distance > patrolDistanceToTheRight * 100)
                {
                    // Negating both components reverses the direction on either axis.
                    CurrentDirection.Value = new Vector2(CurrentDirection.Value.X * -1, CurrentDirection.Value.Y * -1);
                    hasStartPosition = false;
                    isReturningToStartingPoint = true;
                }
                if (!isPatrollingRight && !isReturningToStartingPoint && distance > patrolDistanceToTheLeft * 100)
                {
                    CurrentDirection.Value = new Vector2(CurrentDirection.Value.X * -1, CurrentDirection.Value.Y * -1);
                    hasStartPosition = false;
                    isReturningToStartingPoint = true;
                }
            }
            else if (isReturningToStartingPoint && isPatrollingRight && !isReturningFromAWall)
            {

                // The return leg ends after covering the same limit back from the turn point,
                // which puts the entity at the original start. Direction is not flipped here, so
                // the entity carries on past the start and is then measured against the left
                // limit. The full cycle is start, start+R, start, start−L, start.
                if (distance >= patrolDistanceToTheRight * 100)
                {
                    hasStartPosition = false;
                    isPatrollingRight = false;
                    isReturningToStartingPoint = false;
                }
            }
            else if (isReturningToStartingPoint && !isPatrollingRight && !isReturningFromAWall)
            {

                // Mirror of the right-side return; after it, the entity continues past the start
                // toward the right limit.
                if (distance >= patrolDistanceToTheLeft * 100)
                {
                    hasStartPosition = false;
                    isPatrollingRight = true;
                    isReturningToStartingPoint = false;

                }

            }
            else if (isReturningFromAWall && isReturningToStartingPoint && !isPatrollingRight)
            {
                // A return leg after a wall lasts as far as the entity had travelled before
                // hitting the wall, then the opposite side begins.
                if (distance >= distanceFromTheWall)
                {
                    hasStartPosition = false;
                    isPatrollingRight = true;
                    isReturningToStartingPoint = false;
                    isReturningFromAWall = false;
                }
            }
            else if (isReturningFromAWall && isReturningToStartingPoint && isPatrollingRight)
            {
                if (distance >= distanceFromTheWall)
                {
                    hasStartPosition = false;
                    isPatrollingRight = false;
                    isReturningToStartingPoint = false;
                    isReturningFromAWall = false;

                }
            }

            if (!iAmAFlyingMonster)
            {
                if (!isPatrollingOnY)
                {
                    // Ground walker: only X velocity is driven, so gravity and other Y motion set
                    // by the physics are preserved.
                    rigidBody.Velocity = new Vector3(CurrentDirection.Value.X * monsterBaseVelocity, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
                }
                if (isPatrollingOnY)
                {
                    // Vertical patrol: X takes the raw direction X, which is 0 for (0, ±1), and Y
                    // is driven at full speed.
                    rigidBody.Velocity = new Vector3(CurrentDirection.Value.X, CurrentDirection.Value.Y * monsterBaseVelocity, rigidBody.Velocity.Z);
                }
            }

            else if (iAmAFlyingMonster)
            {
                // Flying monster: Y velocity is forced to 0 every call and X follows the patrol.
                rigidBody.Velocity = new Vector3(CurrentDirection.Value.X * monsterBaseVelocity, 0, rigidBody.Velocity.Z);
            }

        }

        /// <summary>
        /// Same per-frame logic as patrolStart, but the direction is passed and returned by value.
        /// The caller must store the returned vector and pass it back in on the next call, or a
        /// turn is lost.
        /// </summary>
        public Vector2 Start(EntityBase EntityHandle, Vector2 CurrentDirection, float monsterBaseVelocity, float patrolDistanceToTheRight, float patrolDistanceToTheLeft, State CurrentState, bool directionFlipped = false, bool iAmAFlyingMonster = false, bool isPatrollingOnY = false)
        {
            CRigidBody rigidBody = EntityHandle.GetComponent<CRigidBody>().Ref;
            if (isPatrollingOnY)
            {
                isPatrollingOnYAxis = true;

            }

            if (!hasCheckedStartingDirection)
            {
                hasCheckedStartingDirectionFunction(directionFlipped, CurrentDirection);
                // On the first call the caller's direction is replaced by the chosen starting
                // direction.
                CurrentDirection = direction;
            }

            if (!hasStartPosition)
            {
                startingPosition = getPosition(EntityHandle);
                hasStartPosition = true;
            }

            currentPosition = getPosition(EntityHandle);
            Vector2 distanceVector = new Vector2(startingPosition.X - currentPosition.X, startingPosition.Y - currentPosition.Y);

            distance = (float)Math.Sqrt((distanceVector.X * distanceVector.X) + (distanceVector.Y * distanceVector.Y));

            if (!isReturningToStartingPoint && !isReturningFromAWall)
            {

                if (isPatrollingRight && !isReturningToStartingPoint && distance > patrolDistanceToTheRight * 100)
                {
                    CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y * -1);
                    hasStartPosition = false;
                    isReturningToStartingPoint = true;
                }
                if (!isPatrollingRight && !isReturningToStartingPoint && distance > patrolDistanceToTheLeft * 100)
                {
                    CurrentDirection = new Vector2(CurrentDirection.X * -1, CurrentDirection.Y * -1);
                    hasStartPosition = false;
                    isReturningToStartingPoint = true;
                }
            }
            else if (isReturningToStartingPoint && isPatrollingRight && !isReturningFromAWall)
            {

                if (distance >= patrolDistanceToTheRight * 100)
                {
                    hasStartPosition = false;
                    isPatrollingRight = false;
                    isReturningToStartingPoint = false;
                }
            }
            else if (isReturningToStartingPoint && !isPatrollingRight && !isReturningFromAWall)
            {

                if (distance >= patrolDistanceToTheLeft * 100)
                {
                    hasStartPosition = false;
                    isPatrollingRight = true;
                    isReturningToStartingPoint = false;

                }

            }
            else if (isReturningFromAWall && isReturningToStartingPoint && !isPatrollingRight)
            {
                if (distance >= distanceFromTheWall)
                {
                    hasStartPosition = false;
                    isPatrollingRight = true;
                    isReturningToStartingPoint = false;
                    isReturningFromAWall = false;
                }
            }
            else if (isReturningFromAWall && isReturningToStartingPoint && isPatrollingRight)
            {
                if (distance >= distanceFromTheWall)
                {
                    hasStartPosition = false;
                    isPatrollingRight = false;
                    isReturningToStartingPoint = false;
                    isReturningFromAWall = false;

                }
            }

            if (!iAmAFlyingMonster)
            {
                if (!isPatrollingOnY)
                {
                    rigidBody.Velocity = new Vector3(CurrentDirection.X * monsterBaseVelocity, rigidBody.Velocity.Y, rigidBody.Velocity.Z);
                }
                if (isPatrollingOnY)
                {
                    rigidBody.Velocity = new Vector3(CurrentDirection.X, CurrentDirection.Y * monsterBaseVelocity, rigidBody.Velocity.Z);
                }
            }

            else if (iAmAFlyingMonster)
            {
                rigidBody.Velocity = new Vector3(CurrentDirection.X * monsterBaseVelocity, 0, rigidBody.Velocity.Z);
            }
            // Carries any reversal made in this call back to the caller.
            return CurrentDirection;
        }

        /// <summary>
        /// Switches to a return leg at once. Direction is not changed here, and the leg length is
        /// the distance from the last measured anchor.
        /// </summary>
        public void patrolHasHitAWall()
        {
            hasStartPosition = false;
            isReturningToStartingPoint = true;

            // Uses the distance from the most recent patrol call, so it should follow at least one
            // call to patrolStart or Start.
            distanceFromTheWall = distance;
            isReturningFromAWall = true;
        }

        /// <summary>
        /// Returns the X and Y of the position multiplied by 100; the same scaled values are used
        /// for the anchor, the current position and the distances.
        /// </summary>
        public Vector2 getPosition(EntityBase EntityHandle)
        {
            CTransform transform = EntityHandle.Transform.Ref;
            if (transform != null)
            {

                return new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
            }
            // With no transform, returns the scaled form of (1, 1).
            return new Vector2(100, 100);

        }

        /// <summary>
        /// Picks a unit direction from the axis flag and directionFlipped. For example, Y axis with
        /// flip gives (0, -1) and isPatrollingRight false, while X axis without flip gives (1, 0)
        /// and true.
        /// </summary>
        private void hasCheckedStartingDirectionFunction(bool directionFlipped, Vector2 currentDirection)
        {
            if (!isPatrollingOnYAxis)
            {
                if (directionFlipped)
                {
                    direction = new Vector2(-1, 0);
                    isPatrollingRight = false;
                }
                else if (!directionFlipped)
                {
                    direction = new Vector2(1, 0);
                    isPatrollingRight = true;
                }
            }
            else if (isPatrollingOnYAxis)
            {
                if (directionFlipped)
                {
                    direction = new Vector2(0, -1);
                    isPatrollingRight = false;
                }
                else if (!directionFlipped)
                {
                    direction = new Vector2(0, 1);
                    isPatrollingRight = true;

                }
            }
            // Set whichever branch ran, so the direction is never chosen again for this instance.
            hasCheckedStartingDirection = true;
        }
    }
}

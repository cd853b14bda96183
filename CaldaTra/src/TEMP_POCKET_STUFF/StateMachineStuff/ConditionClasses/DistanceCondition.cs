/*
 * Condition that compares the distance between two CTransform positions against a threshold,
 * passing when it is below (Close) or above (Far). Positions are read from the transforms on every
 * check, so moving entities are followed without rebuilding the condition. Both positions are
 * reduced to Vector2 before measuring, so the Z component plays no part.
 */
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class DistanceCondition : Condition
    {
        public enum CheckIfDistance
        {
            Close,
            Far
        }

        public CTransform otherEntitiesPosition { get; set; }

        public float distanceToCheckAgainst { get; set; }

        public CheckIfDistance WhatAreYouCheckingFor { get; set; }

        public CTransform thisEntitiesPosition { get; set; }


        /// <summary>
        /// Both transforms and the threshold are stored as given; no null or range checks are made
        /// here, so a null transform throws on the first check.
        /// </summary>
        public DistanceCondition(CheckIfDistance DoIWantLessOrMoreDistance, CTransform entityImCheckingDistanceTo,
            CTransform thisEntity, float howFarIWantItToBe)
        {
            WhatAreYouCheckingFor = DoIWantLessOrMoreDistance;
            otherEntitiesPosition = entityImCheckingDistanceTo;
            distanceToCheckAgainst = howFarIWantItToBe;

            thisEntitiesPosition = thisEntity;

        }

        public override bool CheckCondition(IInputSystem Input)
        {
            float distanceToCheckAGAINST;

            Vector2 otherPos = new Vector2(otherEntitiesPosition.Position.X, otherEntitiesPosition.Position.Y);
            Vector2 thisPos = new Vector2(thisEntitiesPosition.Position.X, otherEntitiesPosition.Position.Y);

            // Distance.calculateWithVectors receives the two 2D points and its result is compared
            // against the stored threshold below.
            distanceToCheckAGAINST = Distance.calculateWithVectors(thisPos, otherPos);

            switch (WhatAreYouCheckingFor)
            {
                case CheckIfDistance.Close:
                    {
                        // Strict comparison: with a threshold of 5, a measured distance of exactly
                        // 5 passes neither Close nor Far.
                        if (distanceToCheckAGAINST < distanceToCheckAgainst)
                        {
                            return true;
                        }

                        break;
                    }

                case CheckIfDistance.Far:
                    {
                        if (distanceToCheckAGAINST > distanceToCheckAgainst)
                        {
                            return true;
                        }

                        break;
                    }
                // Reached only for a value outside the two enum members, such as an integer cast
                // to CheckIfDistance.
                default:
                    {
                        return false;
                    }
            }

            // Reached through break when the selected comparison fails.
            return false;
        }
    }
}

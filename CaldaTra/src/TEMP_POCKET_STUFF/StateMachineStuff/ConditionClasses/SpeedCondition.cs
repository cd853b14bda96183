/*
 * Condition that compares an entity's horizontal rigid-body speed against a threshold and passes
 * when the speed is faster, slower or exactly equal. Only Velocity.X is read and its absolute
 * value is used, so moving left at 4 and right at 4 are treated alike. Vertical speed never
 * counts.
 */
using System;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses
{
    public class SpeedCondition : Condition
    {
        public enum SpeedCheck
        {
            Fast,
            Slow,
            Exact
        }

        public float SpeedToCheckAgainst { get; set; }

        public EntityBase EntityHandle { get; set; }

        public SpeedCheck SpeedToCheck { get; set; }

        public SpeedCondition(EntityBase entityHandle, SpeedCheck speedToCheck, float speed)
        {
            EntityHandle = entityHandle;
            SpeedToCheck = speedToCheck;
            SpeedToCheckAgainst = speed;
        }

        public override bool CheckCondition(IInputSystem Input)
        {
            float SpeedToCheckAGAINST;


            // Requires a CRigidBody component on the entity, since the handle is dereferenced
            // directly; the input argument is not used.
            SpeedToCheckAGAINST = System.Math.Abs(EntityHandle.GetComponent<CRigidBody>().Ref.Velocity.X);

            switch (SpeedToCheck)
            {
                case SpeedCheck.Fast:
                    {
                        // Strict: against a threshold of 3, a speed of exactly 3 fails both Fast
                        // and Slow and passes only Exact.
                        if (SpeedToCheckAGAINST > SpeedToCheckAgainst)
                        {
                            return true;
                        }
                        return false;

                    }

                case SpeedCheck.Slow:
                    {

                        if (SpeedToCheckAGAINST < SpeedToCheckAgainst)
                        {
                            return true;
                        }
                        return false;


                    }

                case SpeedCheck.Exact:
                    {
                        // Exact float equality: a speed of 2.0001 fails against 2, so this matches
                        // only values that land exactly, such as 0.
                        if (SpeedToCheckAGAINST == SpeedToCheckAgainst)
                        {
                            return true;
                        }
                        return false;

                    }

                // Reached only for a value outside the three enum members.
                default:
                    {
                        return false;
                    }
            }

        }
    }
}

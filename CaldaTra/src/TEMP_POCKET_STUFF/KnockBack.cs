/*
 * Static helpers that turn a collision into knockback on an entity's rigid body. One route
 * overwrites Velocity outright from the contact normal: all of knockMeBack, and the monster branch
 * of ThisObject. The other route adds a mass-scaled force to AccumulatedForce, which the physics
 * step is left to apply: the non-monster branch of ThisObject, and both TEMPKnock overloads. The
 * private helpers sort the normal by axis, pick a horizontal sign and build the vector. No state
 * is kept between calls; every call reads the components it needs from the entity it is given.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public static class KnockBack
    {
        /// <summary>
        /// Sets the entity's velocity from the contact normal. Normals that match no branch, such
        /// as a monster hit with normal Y of 1 or a diagonal normal, leave the velocity unchanged.
        /// </summary>
        public static void knockMeBack(EntityBase EntityHandle, EntityCollisionEventArgs CollidedEntity, float monsterKnockback = 3, bool iAmAMonster = false)
        {
            if(iAmAMonster == false)
            {
                // Only an X normal of exactly 1 or -1 counts as a side hit; anything else takes
                // the vertical route below.
                bool collisionOnX = knockDirection(CollidedEntity);
                float monsterDirection = monsterDirectionKnockBack(CollidedEntity);
                if (collisionOnX == false)
                {
                    // Example with the default strength of 3 and normal (0,-1): the axis is not X
                    // and the direction is 1, so velocity becomes (-3, 6, z).
                    Vector3 knockBack = knockMeBackOnTheY(CollidedEntity, monsterKnockback, monsterDirection);

                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }
                else if(collisionOnX == true)
                {
                    // Example with the default strength of 3 and normal (-1,0): the direction is
                    // -1, so velocity becomes (-3, 3, z).
                    Vector3 knockBack = knockMeBackOnTheX(CollidedEntity, monsterKnockback, monsterDirection);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }
            }
            else if (iAmAMonster == true)
            {
                // Exact float equality is required here, so a normal of -0.99 matches none of
                // these branches.
                if (CollidedEntity.ContactInformation.ContactNormal.X == -1)
                {
                    Vector3 knockBack = new Vector3(monsterKnockback * -1, 1, 0);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }
                else if (CollidedEntity.ContactInformation.ContactNormal.X == 1)
                {
                    Vector3 knockBack = new Vector3(monsterKnockback, 1, 0);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }
                else if (CollidedEntity.ContactInformation.ContactNormal.Y == -1)
                {
                    // A hit from below launches straight up at a fixed speed of 2, ignoring
                    // monsterKnockback.
                    Vector3 knockBack = new Vector3(0, 2, 0);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }

            }

        }
        /// <summary>
        /// will find out what way the entity was hit
        /// </summary>
        /// <returns>true if collided on x plane, else if y plan</returns>
        private static bool knockDirection(EntityCollisionEventArgs CollidedEntity)
        {
            bool collisionIsOnX = false;

            // A diagonal normal such as (0.7,0.7) fails this test and returns false, the same
            // result as a vertical hit.
            if (CollidedEntity.ContactInformation.ContactNormal.X == 1 || CollidedEntity.ContactInformation.ContactNormal.X == -1)
            {
                collisionIsOnX = true;
            }
            else if (CollidedEntity.ContactInformation.ContactNormal.Y == 1 || CollidedEntity.ContactInformation.ContactNormal.Y == -1)
            {
                collisionIsOnX = false;
            }

            return collisionIsOnX;
        }
        /// <summary>
        /// Returns the sign for horizontal push, using a 0.8 threshold so near-axis normals still
        /// count. The first test wins: normal (0.9,0.9) gives 1. Normal (0.6,0.8) gives -1 through
        /// its Y. A normal under 0.8 on both axes gives 0, so there is no horizontal push.
        /// </summary>
        private static float monsterDirectionKnockBack(EntityCollisionEventArgs CollidedEntity)
        {
            float directionToDriveMonster = 0;

            if (CollidedEntity.ContactInformation.ContactNormal.X >= .8f || CollidedEntity.ContactInformation.ContactNormal.Y <= -.8f)
            {
                directionToDriveMonster = 1;
            }
            else if(CollidedEntity.ContactInformation.ContactNormal.X <= -.8f || CollidedEntity.ContactInformation.ContactNormal.Y >= .8f)
            {
                directionToDriveMonster = -1;
            }
            return directionToDriveMonster;
        }
        /// <summary>
        /// Unit XY vector pointing from the other entity toward this one. Example: self at (3,4)
        /// and other at (0,0) gives (0.6,0.8). Z positions are dropped.
        /// </summary>
        private static Vector2 getKnockBackDirection(EntityBase EntityHandle, EntityCollisionEventArgs CollidedEntity)
        {

            Vector2 knockBackDirection;
            Vector2 CurrentDirection = new Vector2(EntityHandle.Transform.Ref.Position.X, EntityHandle.Transform.Ref.Position.Y);
            Vector2 CollideDirection = new Vector2(CollidedEntity.CollidedEntity.Transform.Ref.Position.X, CollidedEntity.CollidedEntity.Transform.Ref.Position.Y);

            knockBackDirection = CurrentDirection - CollideDirection;

            knockBackDirection.Normalize();
            return knockBackDirection;
        }
        private static Vector3 knockMeBackOnTheX(EntityCollisionEventArgs CollidedEntity, float monsterKnockback, float monsterDirection)
        {
            // Only the Z of the other body's velocity survives into the result; X and Y are
            // rebuilt from strength and direction.
            Vector3 knockBack = CollidedEntity.ContactInformation.PrimA.RigidBody.Velocity;
            knockBack = new Vector3(monsterKnockback * monsterDirection, monsterKnockback, knockBack.Z);
            return knockBack;

        }
        private static Vector3 knockMeBackOnTheY(EntityCollisionEventArgs CollidedEntity, float monsterKnockback, float monsterDirection)
        {
            // -monsterDirection becuase on the y plane the real wall will hit the monster before the monster is hit with the direction
            Vector3 knockBack = CollidedEntity.ContactInformation.PrimA.RigidBody.Velocity;
            // The vertical launch here is twice the horizontal one, where the X case uses equal
            // parts.
            knockBack = new Vector3(monsterKnockback * -monsterDirection, monsterKnockback * 2, knockBack.Z);
            return knockBack;
        }
        /// <summary>
        /// CHECK YOUR NORMAL BEFORE USING
        /// </summary>
        public static void ThisObject(EntityBase EntityHandle, EntityCollisionEventArgs CollidedEntity, float monsterKnockback = 2, float forceMultiplier = 1, bool iAmAMonster = false)
        {
            if (iAmAMonster == false)
            {
                Vector3 velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
                Vector2 knockBackDirection = getKnockBackDirection(EntityHandle, CollidedEntity);
                // Converts a height into launch speed with v = sqrt(2gh) under standard gravity.
                // The default of 2 gives sqrt(39.2266), about 6.26.
                monsterKnockback = (float)Math.Sqrt(9.80665f * monsterKnockback * 2);
                float mass = EntityHandle.GetComponent<CRigidBody>().Ref.Mass;
                Vector3 knockBack = new Vector3(monsterKnockback * knockBackDirection.X, monsterKnockback * knockBackDirection.Y, velocity.Z);
                // Multiplying by mass makes the push independent of body weight. The current Z
                // velocity is also fed back in as force, scaled by the same factors.
                EntityHandle.GetComponent<CRigidBody>().Ref.AccumulatedForce += knockBack * mass * forceMultiplier;
                return;
            }
            else if (iAmAMonster == true)
            {
                // This branch is the same as the monster branch in knockMeBack: it sets velocity
                // directly and does not use forceMultiplier.
                if (CollidedEntity.ContactInformation.ContactNormal.X == -1)
                {
                    Vector3 knockBack = new Vector3(monsterKnockback * -1, 1, 0);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }
                else if (CollidedEntity.ContactInformation.ContactNormal.X == 1)
                {
                    Vector3 knockBack = new Vector3(monsterKnockback, 1, 0);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }
                else if (CollidedEntity.ContactInformation.ContactNormal.Y == -1)
                {
                    Vector3 knockBack = new Vector3(0, 2, 0);
                    EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = knockBack;
                    return;
                }

            }
        }
        /// <summary>
        /// The horizontal speed is sqrt(2k): for k=2 that is 2. Vertical then uses the
        /// already-reassigned value, giving sqrt(2·9.80665·2), about 6.26. X is negated, so the
        /// push is opposite to CurrentDirection. Math.Abs keeps the vertical part at zero or above.
        /// </summary>
        public static void TEMPKnock(EntityBase EntityHandle, Vector2 CurrentDirection, float monsterKnockback = 2, float forceMultiplier = 5)
        {
            Vector3 velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
            monsterKnockback = (float)Math.Sqrt(2 * monsterKnockback);
            float singleYLaunchVelocity = (float)Math.Sqrt(2 * (9.80665f * monsterKnockback));
            float mass = EntityHandle.GetComponent<CRigidBody>().Ref.Mass;
            Vector3 knockBack = new Vector3(monsterKnockback * (CurrentDirection.X * -1), Math.Abs(singleYLaunchVelocity * 1 * CurrentDirection.Y)  , velocity.Z);
            EntityHandle.GetComponent<CRigidBody>().Ref.AccumulatedForce += knockBack * mass * forceMultiplier;
            // Writes the computed vector to the console on every call of this overload.
            Console.WriteLine(knockBack);
        }
        /// <summary>
        /// Same as the overload above, but gravity is supplied by the caller. Math.Abs lets either
        /// a positive or a negative gravity value give the same upward launch.
        /// </summary>
        public static void TEMPKnock(EntityBase EntityHandle, Vector2 CurrentDirection, float GravityForce, float monsterKnockback = 2, float forceMultiplier = 5)
        {
            Vector3 velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
            monsterKnockback = (float)Math.Sqrt(2 * monsterKnockback);
            float singleYLaunchVelocity = (float)Math.Sqrt(2 * (Math.Abs(GravityForce) * monsterKnockback));
            float mass = EntityHandle.GetComponent<CRigidBody>().Ref.Mass;
            Vector3 knockBack = new Vector3(monsterKnockback * (CurrentDirection.X * -1), Math.Abs(singleYLaunchVelocity * 1 * CurrentDirection.Y), velocity.Z);
            EntityHandle.GetComponent<CRigidBody>().Ref.AccumulatedForce += knockBack * mass * forceMultiplier;
        }
    }
}

/*
 * Pushes an entity through KnockBack.TEMPKnock with a stored force and a direction that is either
 * assigned directly to KnockBackDirection or worked out from a collision. SetCollidedEntity stores
 * the collision data. While that data is non-null, each DoBehavior call recomputes the direction
 * from the two entities' current positions before applying the push.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using System.Xml.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors
{
    public class KnockBackBehavior : Behavior
    {
        private float Force
        {
            get; set;
        }

        private float Multiplier
        {
            get; set;
        }

        /// <summary>
        /// Kept between calls, so when no collision is set the last computed or externally assigned
        /// value is reused.
        /// </summary>
        public Vector2 KnockBackDirection;
        EntityCollisionEventArgs CollidedEntity
        {
            get; set;
        }

        public KnockBackBehavior(float force, float multiplier)
        {
            Force = force;
            Multiplier = multiplier;
        }

        public override void DoBehavior(EntityBase EntityHandle, float DeltaTime, Vector2 Direction, IInputSystem input = null)
        {
            if(CollidedEntity != null)
            {
                GetKnockBackDirection(EntityHandle);
            }

            KnockBack.TEMPKnock(EntityHandle, KnockBackDirection, Force, 5f);
        }

        void GetKnockBackDirection(EntityBase EntityHandle)
        {
            if(CollidedEntity != null)
            {
                Vector3 collidedPosition = CollidedEntity.CollidedEntity.GetComponent<CTransform>().Ref.Position;
                // Points from this entity toward the collided one, in X and Y only: self at (0,0)
                // and other at (3,4) gives (3,4), which normalizes to (0.6,0.8).
                Vector2 inbetweenPositions = new Vector2(collidedPosition.X - EntityHandle.GetComponent<CTransform>().Ref.Position.X, collidedPosition.Y - EntityHandle.GetComponent<CTransform>().Ref.Position.Y);
                inbetweenPositions.Normalize();
                KnockBackDirection = inbetweenPositions;
            }
        }

        public void SetCollidedEntity(EntityCollisionEventArgs collidedEntity)
        {
            CollidedEntity = collidedEntity;
        }
    }
}

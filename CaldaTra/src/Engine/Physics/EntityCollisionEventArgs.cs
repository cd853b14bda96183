/*
 * Carries the entity that was hit and the contact details to handlers of a collider's collision
 * event.
 */
using System;
using CaldaTra.Engine.Entities;

namespace CaldaTra.Engine.Physics
{
	public class EntityCollisionEventArgs : EventArgs
	{
		public EntityBase CollidedEntity { get; set; }
		public CollisionContact ContactInformation { get; set; }

		public EntityCollisionEventArgs(EntityBase collidedEntity, CollisionContact contactInformation)
		{
			CollidedEntity = collidedEntity;
			ContactInformation = contactInformation;
		}
	}
}

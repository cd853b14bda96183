/*
 * Contract for a collider attached to an EntityBase that carries static, trigger, restitution and
 * friction settings plus its IColliderData, and raises OnColliderModified.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;

namespace CaldaTra.Engine.Physics
{
    public interface IComponentCollider
    {
        public EntityBase ParentEntity { get; }

        public event EventHandler OnColliderModified;

        public bool IsStatic { get; set; }
        public bool IsTrigger { get; set; }

        public float Restitution { get; set; }
        public float Friction { get; set; }

        public IColliderData ColliderData { get; }

        public event EventHandler<EntityCollisionEventArgs> EntityCollisionEvent;
        /// <summary>
        /// A C# event can only be invoked inside its declaring type, so other code raises
        /// EntityCollisionEvent through this method.
        /// </summary>
        public void FireEntityCollisionEvent(EntityCollisionEventArgs args);
    }
}

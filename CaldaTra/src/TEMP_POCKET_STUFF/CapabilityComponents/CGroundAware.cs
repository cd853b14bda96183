/*
 * Gives an entity an IsGrounded flag by delegating to a swappable ground-detection implementation,
 * stored as an engine property and defaulting to the simple collider variant. On every Update,
 * CGroundAware initializes the implementation with the owning entity and system provider if it
 * reports itself uninitialized, then updates it, and IsGrounded reads the result back. The
 * collider variant subscribes to the entity's CRectangleCollider collision event and latches any
 * contact with a tile-map collider whose normal Y is exactly 1. The raycast variant asks the
 * Aether physics service for tile-map hits along a ray placed relative to the entity.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using System.Collections.Generic;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using ProtoBuf;

namespace CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents
{
    public class CGroundAware : CScriptable
    {
        /// <summary>
        /// Key under which the implementation is registered as an engine property.
        /// </summary>
        public const string PropertyNameGroundAwareImplementer = "CGroundAware_GroundAwareImplementer";
        PropertyMetadata<IGroundAwareImplementation> GroundAwareImplementerMetadata;
        Property<IGroundAwareImplementation> GroundAwareImplementerProperty;

        public bool IsGrounded
        {
            get
            {
                // Returns whatever the current implementation computed in its last Update, so the
                // value lags collisions by up to one update.
                return GroundAwareImplementer.IsGrounded;
            }

        }
        public IGroundAwareImplementation GroundAwareImplementer
        {
            get { return GroundAwareImplementerProperty.Value; }
            set 
            {
                GroundAwareImplementerProperty.Value = value; 
            }
        }
        
        public CGroundAware(ISystemProvider systemProvider) : base(systemProvider)
        {
        }
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // GetProperty returns the value holder that the GroundAwareImplementer accessor reads
            // and writes, so the accessor works only after these two lines have run.
            GroundAwareImplementerMetadata = CreateProperty<IGroundAwareImplementation>(PropertyNameGroundAwareImplementer, "category", "description", true, null);
            GroundAwareImplementerProperty = GetProperty(GroundAwareImplementerMetadata, false);
            // Assigned after the property exists; this is the default until something else writes
            // the property.
            GroundAwareImplementer = new GroundAwareImplementationSimpleCollider();
        }
        public override void Update(GameTime time)
        {
            base.Update(time);
            // Taken into a local so the null check, Initialize and Update all act on one object
            // even if the property is reassigned meanwhile.
            IGroundAwareImplementation implementationRef = GroundAwareImplementer;
            if(implementationRef != null)
            {
                // Initialization is deferred to Update, so an implementation assigned later
                // through the property is bound to this entity on the next frame.
                if (!implementationRef.IsInitialized)
                    implementationRef.Initialize(EntityHandle.Ref, systemProvider);

                implementationRef.Update(time);
            }
        }

    }
    /// <summary>
    /// Ground detection driven by collision events from the entity's own CRectangleCollider rather
    /// than by querying the physics world.
    /// </summary>
    [ProtoContract]
    public class GroundAwareImplementationSimpleCollider : IGroundAwareImplementation
    {
        EntityBase entity;
        ISystemProvider systemProvider;
        public bool IsGrounded { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Stays false until a valid CRectangleCollider has been found and subscribed to.
        /// </summary>
        bool collisionsRegistered = false;
        CRectangleCollider recCollider;

        public void Initialize(EntityBase entity, ISystemProvider systemProvider)
        {
            this.entity = entity;
            this.systemProvider = systemProvider;
            // Reset so the next Update looks up the collider on the newly given entity.
            collisionsRegistered = false;
            IsInitialized = true;
        }
        public void Update(GameTime time)
        {
            if(!collisionsRegistered)
            {
                // Retried every Update until the entity has a valid CRectangleCollider, so
                // component creation order does not matter.
                RegisterCollisions();
            }


            // Latch-and-clear: collisions since the previous Update set groundedCall, and it is
            // cleared here. For example, a qualifying contact between frames 1 and 2 makes
            // IsGrounded true at frame 2. It turns false at frame 3 unless another contact
            // arrives.
            IsGrounded = groundedCall;
            groundedCall = false;
        }

        private void RegisterCollisions()
        {
            if(!collisionsRegistered)
            {
                ObjectHandle<CRectangleCollider> recColliderHandle = entity.GetComponent<CRectangleCollider>();
                if(recColliderHandle != null && recColliderHandle.ReferenceIsValid)
                {
                    recCollider = recColliderHandle.Ref;
                    recCollider.EntityCollisionEvent += RecCollider_EntityCollisionEvent;
                    collisionsRegistered = true;
                }
            }
        }
        void UnregisterCollisions()
        {
            if (!collisionsRegistered)
                return;

        }

        /// <summary>
        /// Written only by the collision handler and consumed by Update.
        /// </summary>
        bool groundedCall = false;
        private void RecCollider_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            ObjectHandle<CTileMapCompositeCollider> tileMapCollider = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

            // Only hits on entities with a valid CTileMapCompositeCollider count, and the normal's
            // Y must equal 1.0f exactly. A sloped normal such as (0.6, 0.8) is ignored.
            if(tileMapCollider != null && tileMapCollider.ReferenceIsValid && e.ContactInformation.ContactNormal.Y == 1.0f)
            {
                groundedCall = true;
            }
        }
    }

    /// <summary>
    /// Ground detection by raycasting through the Aether physics service; IsGrounded is recomputed
    /// from scratch on each Update.
    /// </summary>
    [ProtoContract]
    public class GroundAwareImplementerAetherRaycast : IGroundAwareImplementation
    {
        EntityBase entity;
        ISystemProvider systemProvider;
        /// <summary>
        /// protobuf-net serializes only the two ray endpoints, under field numbers 1 and 2; the
        /// entity and provider are rebound through Initialize.
        /// </summary>
        [ProtoMember(1)]
        public Vector2 RayStart { get; set; }
        [ProtoMember(2)]
        public Vector2 RayEnd { get; set; }

        public bool IsGrounded { get; private set; }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Stores the entity and provider that Update needs to find the position and the physics
        /// service.
        /// </summary>
        public void Initialize(EntityBase entity, ISystemProvider systemProvider)
        {
            this.entity = entity;
            this.systemProvider = systemProvider;
        }

        public void Update(GameTime time)
        {
            // Ray endpoints are offsets from the entity position.
            var phys = systemProvider.GetSystem<IServiceManagerSystem>().GetService<Physics.AetherPhysicsService>();
            // Only X and Y are used; Z is dropped. With position (5, 2, 7), RayStart (0, 0) and
            // RayEnd (0, 1), the ray runs from (5, 2) to (5, 3).
            Vector3 position = entity.Transform.Ref.Position;
            Vector2 offset = new Vector2(position.X, position.Y);

            List<Physics.RaycastCollisionResult<CTileMapCompositeCollider>> raycastresults = phys.Raycast<CTileMapCompositeCollider>(RayStart + offset, RayEnd + offset);
            // Any CTileMapCompositeCollider hit along the ray counts as grounded; other collider
            // types are not queried.
            IsGrounded = raycastresults.Count > 0;

        }
    }
}

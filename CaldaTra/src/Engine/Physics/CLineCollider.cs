/*
 * Exposes a line-shaped collider as an entity component by keeping a ColliderDataLine3D in an
 * engine property that InitializeProperties creates. The static, trigger, restitution and friction
 * settings are read and written directly on the stored data object. The property's change
 * notification is raised again as OnColliderModified. Subscribers to EntityCollisionEvent hear
 * about a collision only when outside code calls FireEntityCollisionEvent.
 */
namespace CaldaTra.Engine.Physics
{
    using Entities;
    using Properties;
    using CaldaTra.Engine.Properties;
    using CaldaTra.Engine.Systems;
    using CaldaTra.Structures;
    using System;

    public class CLineCollider : ComponentBase, IComponentCollider
    {
        public const string PropertyNameLineColliderData = "CLineCollider_LineColliderData";
        private PropertyMetadata<ColliderDataLine3D> LineColliderDataMetadata;
        private Property<ColliderDataLine3D> LineColliderDataProperty;

        public event EventHandler<EntityCollisionEventArgs> EntityCollisionEvent;

        public event EventHandler OnColliderModified;

        /// <summary>
        /// Backed by LineColliderDataProperty, which only InitializeProperties assigns, so this
        /// property and every accessor built on it need that call to have run first.
        /// </summary>
        public ColliderDataLine3D LineColliderData
        {
            get
            {
                return LineColliderDataProperty.Value;
            }
            set
            {
                LineColliderDataProperty.Value = value;
            }
        }

        public IColliderData ColliderData
        {
            get
            {
                return LineColliderData;
            }
        }

        /// <summary>
        /// This setter and the next three change a field on the current data object in place; they
        /// do not assign a new object to the property.
        /// </summary>
        public bool IsStatic
        {
            get
            {
                return LineColliderData.IsStatic;
            }
            set
            {
                LineColliderData.IsStatic = value;
            }
        }

        public bool IsTrigger
        {
            get
            {
                return LineColliderData.IsTrigger;
            }
            set
            {
                LineColliderData.IsTrigger = value;
            }
        }

        public float Restitution
        {
            get
            {
                return LineColliderData.Restitution;
            }
            set
            {
                LineColliderData.Restitution = value;
            }
        }

        public float Friction
        {
            get
            {
                return LineColliderData.Friction;
            }
            set
            {
                LineColliderData.Friction = value;
            }
        }

        public EntityBase ParentEntity
        {
            get
            {
                return this.EntityHandle.Ref;
            }
        }

        public CLineCollider(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        /// <summary>
        /// Builds a line from pointA to pointB that is neither static nor a trigger, with zero
        /// restitution and zero friction.
        /// </summary>
        public CLineCollider(Microsoft.Xna.Framework.Vector3 pointA, Microsoft.Xna.Framework.Vector3 pointB, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.LineColliderData = new ColliderDataLine3D(new CaldaTra.Structures.Line3D(pointA, pointB), false, false, 0f, 0f);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            LineColliderDataMetadata = CreateProperty<ColliderDataLine3D>(PropertyNameLineColliderData, "category", "description", true, null);
            LineColliderDataProperty = GetProperty(LineColliderDataMetadata, false);

            LineColliderData = new ColliderDataLine3D();


            // The handler is attached after the default assignment above, so that initial value
            // never reaches it and does not raise OnColliderModified.
            LineColliderDataProperty.BasePropertyChanged += LineColliderDataProperty_BasePropertyChanged;


        }

        private void LineColliderDataProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OnColliderModified != null)
            {
                // Subscribers receive null event args rather than EventArgs.Empty, so they must
                // not dereference the second argument.
                OnColliderModified(this, null);
            }
        }

        public void FireEntityCollisionEvent(EntityCollisionEventArgs args)
        {
            if(EntityCollisionEvent != null)
            {
                EntityCollisionEvent(this, args);
            }
        }
    }
}

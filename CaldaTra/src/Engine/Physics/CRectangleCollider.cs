/*
 * Keeps all of a rectangle collider's settings in one ColliderDataRectangle object held by a
 * component property. The static and trigger flags, corners, restitution and friction are
 * pass-through accessors onto that object. InitializeProperties must run before any accessor is
 * used, because it creates the property every getter and setter reads through and hooks its change
 * notification. A static converter moves older saved data, which kept four settings as separate
 * properties, into the single data object.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Physics
{
    public class CRectangleCollider : ComponentBase, IComponentCollider
    {
        /// <summary>
        /// The four deprecated names are the keys of the older layout's separate properties; in
        /// this file only the V0-to-V1 converter reads them.
        /// </summary>
        public const string Deprecated_PropertyNameIsStatic = "RectangleColliderIsStatic";
        public const string Deprecated_PropertyNameIsTrigger = "RectangleCollider_IsTrigger";
        public const string Deprecated_PropertyNameTopLeft = "RectangleColliderTopLeft";
        public const string Deprecated_PropertyNameBottomRight = "RectangleColliderBottomRight";

        /// <summary>
        /// Key under which InitializeProperties registers the single data property.
        /// </summary>
        public const string PropertyNameRectangleColliderData = "CRectangleCollider_RectangleColliderData";
        private PropertyMetadata<ColliderDataRectangle> RectangleColliderDataMetadata;
        private Property<ColliderDataRectangle> RectangleColliderDataProperty;

        public ColliderDataRectangle RectangleColliderData
        {
            get
            {
                return RectangleColliderDataProperty.Value;
            }
            set
            {
                RectangleColliderDataProperty.Value = value;
            }
        }

        /// <summary>
        /// Reads and writes a field of the held data object rather than a property of its own, so
        /// it depends on InitializeProperties having assigned that object.
        /// </summary>
        public bool IsStatic
        {
            get
            {
                return RectangleColliderData.IsStatic;
            }
            set
            {
                RectangleColliderData.IsStatic = value;
            }
        }

        public bool IsTrigger
        {
            get
            {
                return RectangleColliderData.IsTrigger;
            }
            set
            {
                RectangleColliderData.IsTrigger = value;
            }
        }

        public Vector2 TopLeft
        {
            get
            {
                return RectangleColliderData.TopLeft;
            }
            set
            {
                RectangleColliderData.TopLeft = value;
            }
        }

        public Vector2 BottomRight
        {
            get
            {
                return RectangleColliderData.BottomRight;
            }
            set
            {
                RectangleColliderData.BottomRight = value;
            }
        }
        public float Restitution
        {
            get
            {
                return RectangleColliderData.Restitution;
            }
            set
            {
                RectangleColliderData.Restitution = value;
            }
        }
        public float Friction
        {
            get
            {
                return RectangleColliderData.Friction;
            }
            set
            {
                RectangleColliderData.Friction = value;
            }
        }

        /// <summary>
        /// Returns the same object as the interface type, so changes made through it show up in
        /// every accessor here.
        /// </summary>
        public IColliderData ColliderData
        {
            get
            {
                return RectangleColliderData;
            }
        }

        public event EventHandler<EntityCollisionEventArgs> EntityCollisionEvent;

        public EntityBase ParentEntity
        {
            get
            {
                return EntityHandle.Ref;
            }
        }

        public CRectangleCollider(ISystemProvider systemProvider) : base (systemProvider)
        {
        }

        /// <summary>
        /// Assigns through RectangleColliderData, so the backing property must already exist when
        /// this body runs; flags start false and restitution and friction at 0.
        /// </summary>
        public CRectangleCollider(Vector2 topLeft, Vector2 bottomRight, ISystemProvider systemProvider) : base (systemProvider)
        {
            RectangleColliderData = new ColliderDataRectangle(topLeft, bottomRight, false, false, 0, 0); ;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // The metadata is registered first and the live property is then fetched with it. The
            // default value has both corners at zero, no flags, and zero restitution and friction.
            RectangleColliderDataMetadata = CreateProperty<ColliderDataRectangle>(PropertyNameRectangleColliderData, "category", "description", true, string.Empty, null);
            RectangleColliderDataProperty = GetProperty<ColliderDataRectangle>(RectangleColliderDataMetadata, false);
            RectangleColliderData = new ColliderDataRectangle(Vector2.Zero, Vector2.Zero, false, false, 0, 0); ;
            // Subscribing only after the default is assigned keeps that first assignment from
            // raising OnColliderModified.
            RectangleColliderDataProperty.PropertyChanged += RectangleColliderDataProperty_PropertyChanged;
        }

        public event EventHandler OnColliderModified;

        /// <summary>
        /// Drops the old and new values and passes null args, so subscribers learn only that the
        /// collider changed.
        /// </summary>
        private void RectangleColliderDataProperty_PropertyChanged(object sender, CaldaTra.Engine.Properties.PropertyChangedEventArgs<ColliderDataRectangle> e)
        {
            if (OnColliderModified != null) OnColliderModified(this, null);
        }

        public void FireEntityCollisionEvent(EntityCollisionEventArgs args)
        {
            // Copying the delegate to a local before the null test means the invoked list cannot
            // become null between the test and the call.
            var collisionEvent = EntityCollisionEvent;
            if (collisionEvent != null)
            {
                collisionEvent(this, args);
            }
        }

        /// <summary>
        /// Reads the four deprecated values and builds one data object from them, with restitution
        /// and friction 0. For example, TopLeft (-1,-1), BottomRight (1,1) and IsStatic true give a
        /// static, non-trigger collider with those corners.
        /// </summary>
        public static object CRectangleColliderConvert_V0_V1(object v0Object, StraySerializationContext serializationContext)
        {
            var rectangleCollider = v0Object as CRectangleCollider;

            var topLeft = rectangleCollider.GetProperty<Vector2>(CRectangleCollider.Deprecated_PropertyNameTopLeft, false).Value;
            var bottomRight = rectangleCollider.GetProperty<Vector2>(CRectangleCollider.Deprecated_PropertyNameBottomRight, false).Value;
            var isStatic = rectangleCollider.GetProperty<bool>(CRectangleCollider.Deprecated_PropertyNameIsStatic, false).Value;
            var isTrigger = rectangleCollider.GetProperty<bool>(CRectangleCollider.Deprecated_PropertyNameIsTrigger, false).Value;
            rectangleCollider.RectangleColliderData = new ColliderDataRectangle(topLeft, bottomRight, isStatic, isTrigger, 0, 0);

            // The deprecated properties are then reset to zero and false, so they no longer carry
            // the collider's real values.
            rectangleCollider.SetValue<Vector2>(CRectangleCollider.Deprecated_PropertyNameTopLeft, Vector2.Zero);
            rectangleCollider.SetValue<Vector2>(CRectangleCollider.Deprecated_PropertyNameBottomRight, Vector2.Zero);
            rectangleCollider.SetValue<bool>(CRectangleCollider.Deprecated_PropertyNameIsStatic, false);
            rectangleCollider.SetValue<bool>(CRectangleCollider.Deprecated_PropertyNameIsTrigger, false);

            return rectangleCollider;
        }
    }
}

/*
 * Places one collider in the quad-tree partition by pairing its shape data with the rigid body,
 * transform and component it belongs to. It also keeps a cached flat bounding box oriented by
 * WorldTransform. The box is computed from the collider's local box when the object is built, and
 * again only when UpdateBoundingBox is called, so changes to either input leave BoundingBox stale
 * until then.
 */
using Microsoft.Xna.Framework;
using QuadTrees;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics.Partitioning;
using System;
using System.Linq;

namespace CaldaTra.Engine.Physics
{
    public class CollidingPrimitive : IQuadTreeContent
    {
        //this assumes translation == 0! (only has scale + rotation)
        public Matrix WorldTransform { get; set; }

        private RectangleF boundingBox;

        public CRigidBody RigidBody { get; set; }

        public CTransform Transform { get; set; }

        public IComponentCollider ComponentCollider { get; set; }

        public IColliderData Collider { get; set; }

        public bool IsTrigger { get { return Collider.IsTrigger; } }

        public Vector3 Position { get; set; }

        /// <summary>
        /// CollisionContact widens this to ulong for its pair key.
        /// </summary>
        public uint PrimId { get; set; }

        public CollidingPrimitive(CRigidBody rigidBody, CTransform transform, IComponentCollider componentCollider, IColliderData collider, Vector3 position, Matrix worldTransform)
        {
            this.RigidBody = rigidBody;
            this.Transform = transform;
            this.ComponentCollider = componentCollider;
            this.Collider = collider;
            this.Position = position;
            this.WorldTransform = worldTransform;

            UpdateBoundingBox();
        }

        /// <summary>
        /// All four corners are transformed, not just two, because rotation can move any corner to
        /// an extreme. The min and max of the results give the enclosing axis-aligned box.
        /// </summary>
        public void UpdateBoundingBox()
        {
            var tmpBox = Collider.FlatBoundingBox;
            var topLeft = new Vector2(tmpBox.X, tmpBox.Y);
            var topRight = new Vector2(tmpBox.Right, tmpBox.Top);
            var bottomLeft = new Vector2(tmpBox.Left, tmpBox.Bottom);
            var bottomRight = new Vector2(tmpBox.Right, tmpBox.Bottom);

            topLeft = Vector2.Transform(topLeft, WorldTransform);
            topRight = Vector2.Transform(topRight, WorldTransform);
            bottomLeft = Vector2.Transform(bottomLeft, WorldTransform);
            bottomRight = Vector2.Transform(bottomRight, WorldTransform);


            float top = Math.Max(Math.Max(topLeft.Y, topRight.Y), Math.Max(bottomLeft.Y, bottomRight.Y));
            float bottom = Math.Min(Math.Min(topLeft.Y, topRight.Y), Math.Min(bottomLeft.Y, bottomRight.Y));
            float left = Math.Min(Math.Min(topLeft.X, topRight.X), Math.Min(bottomLeft.X, bottomRight.X));
            float right = Math.Max(Math.Max(topLeft.X, topRight.X), Math.Max(bottomLeft.X, bottomRight.X));

            // Pads each side by 0.01: transformed corners spanning X from -2 to 2 give left -2.01
            // and width 4.02.
            float extra = .01f;

            var newBox = new RectangleF(left - extra, top + extra,(right - left) + 2 * extra,
                                                                    (top - bottom) + 2 * extra);
            boundingBox = newBox;
        }

        public RectangleF BoundingBox
        {
            get
            {
                return boundingBox;
            }
        }
    }
}

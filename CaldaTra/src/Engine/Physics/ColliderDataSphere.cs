/*
 * Describes a sphere collider by its radius alone, centred on the local origin, with no position
 * stored here.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using QuadTrees;

namespace CaldaTra.Engine.Physics
{
    [ProtoContract]
    public class ColliderDataSphere : IColliderData
    {
        [ProtoMember(1)]
        public bool IsStatic { get; set; }

        [ProtoMember(2)]
        public bool IsTrigger { get; set; }

        [ProtoMember(3)]
        public float Radius { get; set; }

        [ProtoMember(4)]
        public float Restitution { get; set; }

        [ProtoMember(5)]
        public float Friction { get; set; }

        public ColliderType ColliderType
        {
            get { return ColliderType.Sphere; }
        }

        public QuadTrees.RectangleF FlatBoundingBox
        {
            get
            {
                // A square around the origin whose side is twice the radius: radius 3 gives left
                // -3, top 3, and width and height 6, while a zero radius gives a zero-size box.
                return new RectangleF(-Radius, Radius, Radius*2, Radius*2);
            }
        }

        public ColliderDataSphere()
        {

        }

        public ColliderDataSphere(float radius, bool isStatic, bool isTrigger, float restitution, float friction)
        {
            this.IsStatic = isStatic;
            this.IsTrigger = isTrigger;
            this.Radius = radius;

            this.Restitution = restitution;
            this.Friction = friction;
        }
    }
}

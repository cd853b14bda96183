using System;
using System.Linq;
using QuadTrees;
using ProtoBuf;
using CaldaTra.Structures;

namespace CaldaTra.Engine.Physics
{
    /// <summary>
    /// Line collider data; only X and Y of the line are used for the flat box.
    /// </summary>
    [ProtoContract]
    public class ColliderDataLine3D : IColliderData
    {
        public const float BoundingBoxIncrease = 0.1f;

        [ProtoMember(1)]
        public bool IsStatic { get; set; }

        [ProtoMember(2)]
        public bool IsTrigger { get; set; }

        /// <summary>
        /// Since a 3D line has 2 points already, there is no need for an additional 2 point member
        /// </summary>
        [ProtoMember(3)]
        public Line3D CollisionLine { get; set; }

        [ProtoMember(4)]
        public float Restitution { get; set; }

        [ProtoMember(5)]
        public float Friction { get; set; }

        public ColliderType ColliderType
        {
            get { return ColliderType.Line; }
        }

        public RectangleF FlatBoundingBox
        {
            get
            {
                //flat = 2d
                //probably necessary to assume that this line may be traveling "backwards" - i.e. it's Start/End values are flipped from top left's position of greater value
                float left = Math.Min(CollisionLine.SX, CollisionLine.EX) - BoundingBoxIncrease;  //line position should be zero
                float right = Math.Max(CollisionLine.SX, CollisionLine.EX) + BoundingBoxIncrease;
                float bottom = Math.Min(CollisionLine.SY, CollisionLine.EY) - BoundingBoxIncrease;//when this is true the other two values should also
                float top = Math.Max(CollisionLine.SY, CollisionLine.EY) + BoundingBoxIncrease;   //be switched as they refer to the line
                
                // Height is top minus bottom with Y at the top edge; a line from (0,0) to (2,1)
                // gives X -0.1, Y 1.1, width 2.2, height 1.2.
                return new RectangleF(left, top, right - left, top - bottom);
            }
        }

        public ColliderDataLine3D()
        {
            CollisionLine = new Line3D();
        }

        public ColliderDataLine3D(Line3D CollisionLine, bool isStatic, bool isTrigger, float restitution, float friction)
        {
            this.IsStatic = isStatic;
            this.IsTrigger = isTrigger;

            this.CollisionLine = CollisionLine;

            this.Restitution = restitution;
            this.Friction = friction;
        }
    }
}

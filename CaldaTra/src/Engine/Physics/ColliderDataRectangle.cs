/*
 * Describes an axis-aligned rectangle collider in local space, storing its corners as two vectors
 * and exposing each edge as a separate float. Serialization covers the four edge properties and
 * the flags but not the corner vectors, so a deserialized object rebuilds TopLeft and BottomRight
 * through the edge setters.
 */
using Microsoft.Xna.Framework;
using QuadTrees;
using System.Xml.Linq;
using ProtoBuf;

namespace CaldaTra.Engine.Physics
{
    [ProtoContract]
    public class ColliderDataRectangle : IColliderData
    {
        public Vector2 TopLeft { get; set; }

        public Vector2 BottomRight { get; set; }

        [ProtoMember(5)]
        public bool IsStatic { get; set; }

        [ProtoMember(6)]
        public bool IsTrigger { get; set; }

        [ProtoMember(7)]
        public float Restitution { get; set; }

        [ProtoMember(8)]
        public float Friction { get; set; }

        public RectangleF FlatBoundingBox
        {
            get
            {
                // Treats Top as the larger Y, so the height is Top minus Bottom: TopLeft (0, 10)
                // and BottomRight (4, 2) give a box at (0, 10) with width 4 and height 8.
                return new RectangleF(Left, Top, Right-Left, Top-Bottom);
            }
        }

        public ColliderType ColliderType
        {
            get { return ColliderType.Rectangle; }
        }

        public ColliderDataRectangle()
        {

        }

        public ColliderDataRectangle(Vector2 tl, Vector2 br, bool isStatic, bool isTrigger, float restitution, float friction)
        {
            this.TopLeft = tl;
            this.BottomRight = br;
            this.IsStatic = isStatic;
            this.IsTrigger = isTrigger;
            this.Restitution = restitution;
            this.Friction = friction;
        }

        [ProtoMember(1)]
        public float Left
        {
            get
            {
                return TopLeft.X;
            }
            set
            {
                // Vector2 is a value type held by an auto-property, so each edge setter replaces
                // the whole corner with one component changed.
                TopLeft = new Vector2(value, TopLeft.Y);
            }
        }

        [ProtoMember(2)]
        public float Right
        {
            get
            {
                return BottomRight.X;
            }
            set
            {
                BottomRight = new Vector2(value, BottomRight.Y);
            }
        }

        [ProtoMember(3)]
        public float Top
        {
            get
            {
                return TopLeft.Y;
            }
            set
            {
                TopLeft = new Vector2(TopLeft.X, value);
            }
        }

        [ProtoMember(4)]
        public float Bottom
        {
            get
            {
                return BottomRight.Y;
            }
            set
            {
                BottomRight = new Vector2(BottomRight.X, value);
            }
        }
    }
}

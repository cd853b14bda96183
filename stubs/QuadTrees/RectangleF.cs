// Stand-in for QuadTrees.RectangleF, written from the engine's callers (QuadTree, QuadTreeNode,
// CollidingPrimitive, CollisionDetector, ColliderData*, WidgetDrawColliderService).
// y-up: X is the left edge, Y the top edge, Bottom = Y - Height.
namespace QuadTrees
{
    /// <summary>
    /// An axis-aligned rectangle in y-up coordinates. A value type, so a copy can be changed
    /// without touching the original.
    /// </summary>
    public struct RectangleF
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left => X;

        public float Right => X + Width;

        public float Top => Y;

        public float Bottom => Y - Height;

        /// <summary>
        /// True when <paramref name="rect"/> lies wholly inside this rectangle; shared edges count
        /// as inside.
        /// </summary>
        public bool Contains(RectangleF rect)
        {
            return Left <= rect.Left && rect.Right <= Right && rect.Top <= Top && Bottom <= rect.Bottom;
        }

        /// <summary>
        /// True when the two rectangles overlap with a non-zero area; rectangles that only share
        /// an edge do not intersect.
        /// </summary>
        public bool IntersectsWith(RectangleF rect)
        {
            return rect.Left < Right && Left < rect.Right && rect.Bottom < Top && Bottom < rect.Top;
        }

        public override string ToString()
        {
            return $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
        }
    }
}

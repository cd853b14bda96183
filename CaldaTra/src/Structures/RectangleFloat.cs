using Microsoft.Xna.Framework;

namespace CaldaTra.Structures
{
    /// <summary>
    /// Rectangle with float edges in UI coordinates (Y grows downwards), used to clip where input
    /// may land.
    /// </summary>
    public struct RectangleFloat
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public float Right => X + Width;
        public float Bottom => Y + Height;

        public RectangleFloat(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Edges are inclusive, so a press exactly on the border counts as inside.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.X >= X && point.X <= Right && point.Y >= Y && point.Y <= Bottom;
        }

        /// <summary>
        /// The overlap of two rectangles; rectangles that do not overlap give an empty one.
        /// </summary>
        public static RectangleFloat Intersect(RectangleFloat a, RectangleFloat b)
        {
            float left = System.Math.Max(a.X, b.X);
            float top = System.Math.Max(a.Y, b.Y);
            float right = System.Math.Min(a.Right, b.Right);
            float bottom = System.Math.Min(a.Bottom, b.Bottom);
            if (right < left || bottom < top)
            {
                return new RectangleFloat(left, top, 0, 0);
            }
            return new RectangleFloat(left, top, right - left, bottom - top);
        }
    }
}

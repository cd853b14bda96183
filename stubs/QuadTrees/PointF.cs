// Stand-in for QuadTrees.PointF, written from its one caller (Partitioning/QuadTreeNode.cs).
namespace QuadTrees
{
    /// <summary>
    /// A point in the same y-up coordinates as <see cref="RectangleF"/>.
    /// </summary>
    public struct PointF
    {
        public float X { get; set; }

        public float Y { get; set; }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return $"{{X={X}, Y={Y}}}";
        }
    }
}

// Stand-in for tainicom.Aether.Physics2D.Common.Vertices: a list of points, written from the
// engine's callers (box outlines, tile-map loops, debug drawing).
using Microsoft.Xna.Framework;

namespace tainicom.Aether.Physics2D.Common
{
    /// <summary>
    /// An ordered list of points describing a polygon or a loop.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(int capacity)
            : base(capacity)
        {
        }

        internal Vertices(IEnumerable<Vector2> points)
            : base(points)
        {
        }
    }
}

// Stand-in for tainicom.Aether.Physics2D.Collision.Shapes.Shape, PolygonShape and ChainShape,
// written from the engine's callers (box fixtures and tile-map loops in AetherPhysicsService,
// outlines in WidgetDrawAetherPhysicsService). Vertices are in body-local coordinates.
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Common;

namespace tainicom.Aether.Physics2D.Collision.Shapes
{
    /// <summary>
    /// Base of the fixture shapes.
    /// </summary>
    public abstract class Shape
    {
        /// <summary>
        /// Skin around the shape: the solid surface lies this far outside the vertices. Boxes have
        /// 0.01 (the engine shrinks its boxes by that much so the surface matches the collider);
        /// chain edges have none, so a box rests exactly on a tile edge.
        /// </summary>
        internal float Radius;

        internal float Density;

        /// <summary>
        /// Area of the shape in body-local units; 0 for shapes without an inside.
        /// </summary>
        internal abstract float Area { get; }

        /// <summary>
        /// Centre of the area in body-local coordinates.
        /// </summary>
        internal abstract Vector2 Centroid { get; }
    }

    /// <summary>
    /// A convex polygon; the engine builds boxes of four corners. Collision treats it by the
    /// axis-aligned box around its corners after the body's rotation.
    /// </summary>
    public class PolygonShape : Shape
    {
        private Vertices vertices;

        public PolygonShape(Vertices vertices, float density)
        {
            Radius = 0.01f;
            Density = density;
            Vertices = vertices;
        }

        /// <summary>
        /// The corners. Setting copies the given list, so later changes to it do not reach the
        /// shape.
        /// </summary>
        public Vertices Vertices
        {
            get
            {
                return vertices;
            }
            set
            {
                vertices = new Vertices(value);
            }
        }

        internal override float Area
        {
            get
            {
                return Math.Abs(SignedArea());
            }
        }

        internal override Vector2 Centroid
        {
            get
            {
                float area = SignedArea();
                if (vertices.Count == 0)
                {
                    return Vector2.Zero;
                }
                if (area == 0f)
                {
                    Vector2 sum = Vector2.Zero;
                    foreach (Vector2 v in vertices)
                    {
                        sum += v;
                    }
                    return sum / vertices.Count;
                }

                float cx = 0f;
                float cy = 0f;
                for (int i = 0; i < vertices.Count; i++)
                {
                    Vector2 a = vertices[i];
                    Vector2 b = vertices[(i + 1) % vertices.Count];
                    float cross = a.X * b.Y - b.X * a.Y;
                    cx += (a.X + b.X) * cross;
                    cy += (a.Y + b.Y) * cross;
                }
                return new Vector2(cx, cy) / (6f * area);
            }
        }

        private float SignedArea()
        {
            float sum = 0f;
            for (int i = 0; i < vertices.Count; i++)
            {
                Vector2 a = vertices[i];
                Vector2 b = vertices[(i + 1) % vertices.Count];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum * 0.5f;
        }
    }

    /// <summary>
    /// A closed loop of edges: each vertex joins the next and the last joins the first. The edges
    /// are two-sided and have no thickness.
    /// </summary>
    public class ChainShape : Shape
    {
        internal ChainShape(Vertices vertices)
        {
            Radius = 0f;
            Density = 0f;
            Vertices = new Vertices(vertices);
        }

        public Vertices Vertices { get; }

        /// <summary>
        /// Number of edges of the loop.
        /// </summary>
        internal int EdgeCount
        {
            get
            {
                return Vertices.Count < 2 ? 0 : Vertices.Count;
            }
        }

        internal void GetEdge(int index, out Vector2 start, out Vector2 end)
        {
            start = Vertices[index];
            end = Vertices[(index + 1) % Vertices.Count];
        }

        internal override float Area
        {
            get
            {
                return 0f;
            }
        }

        internal override Vector2 Centroid
        {
            get
            {
                return Vector2.Zero;
            }
        }
    }
}

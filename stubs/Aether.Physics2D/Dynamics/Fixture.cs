// Stand-in for tainicom.Aether.Physics2D.Dynamics.Fixture, written from the engine's callers
// (AetherPhysicsService builds box and loop fixtures; the query, raycast and debug-draw callers
// read Tag, Body and Shape).
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Collision;
using tainicom.Aether.Physics2D.Collision.Shapes;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace tainicom.Aether.Physics2D.Dynamics
{
    /// <summary>
    /// Attaches a shape to a body, with its surface settings.
    /// </summary>
    public class Fixture
    {
        private static int nextId;

        /// <summary>
        /// Creation order; orders the two fixtures of a contact.
        /// </summary>
        internal readonly int Id;

        public Fixture(Shape shape)
        {
            Shape = shape;
            Friction = 0.2f;
            Restitution = 0f;
            Id = Interlocked.Increment(ref nextId);
        }

        public Shape Shape { get; }

        /// <summary>
        /// The body this fixture is on; null until added to one.
        /// </summary>
        public Body Body { get; internal set; }

        /// <summary>
        /// Friction coefficient; two touching fixtures use the square root of the product of
        /// theirs.
        /// </summary>
        public float Friction { get; set; }

        /// <summary>
        /// Bounciness; two touching fixtures use the larger of theirs.
        /// </summary>
        public float Restitution { get; set; }

        /// <summary>
        /// A sensor reports contacts but never pushes or is pushed.
        /// </summary>
        public bool IsSensor { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// Raised when this fixture starts touching another one.
        /// </summary>
        public event OnCollisionEventHandler OnCollision;

        internal bool RaiseOnCollision(Fixture other, Contact contact)
        {
            bool keep = true;
            if (OnCollision != null)
            {
                foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                {
                    keep &= handler(this, other, contact);
                }
            }
            return keep;
        }

        /// <summary>
        /// Number of separately colliding parts: one per edge for a loop, one otherwise.
        /// </summary>
        internal int ChildCount
        {
            get
            {
                ChainShape chain = Shape as ChainShape;
                return chain != null ? chain.EdgeCount : 1;
            }
        }

        /// <summary>
        /// World box of a polygon (or of a whole loop) with the body placed at
        /// <paramref name="bodyPosition"/>, including the shape's skin.
        /// </summary>
        internal AABB ComputeAABB(Vector2 bodyPosition)
        {
            List<Vector2> points;
            PolygonShape polygon = Shape as PolygonShape;
            if (polygon != null)
            {
                points = polygon.Vertices;
            }
            else
            {
                points = ((ChainShape)Shape).Vertices;
            }

            if (points.Count == 0)
            {
                return new AABB(bodyPosition, bodyPosition);
            }

            Vector2 min = new Vector2(float.MaxValue);
            Vector2 max = new Vector2(float.MinValue);
            foreach (Vector2 local in points)
            {
                Vector2 world = Body.LocalToWorld(local, bodyPosition);
                min = Vector2.Min(min, world);
                max = Vector2.Max(max, world);
            }
            Vector2 skin = new Vector2(Shape.Radius);
            return new AABB(min - skin, max + skin);
        }

        /// <summary>
        /// World end points of edge <paramref name="index"/> of a loop, with the body placed at
        /// <paramref name="bodyPosition"/>.
        /// </summary>
        internal void GetWorldEdge(int index, Vector2 bodyPosition, out Vector2 start, out Vector2 end)
        {
            ((ChainShape)Shape).GetEdge(index, out Vector2 localStart, out Vector2 localEnd);
            start = Body.LocalToWorld(localStart, bodyPosition);
            end = Body.LocalToWorld(localEnd, bodyPosition);
        }
    }
}

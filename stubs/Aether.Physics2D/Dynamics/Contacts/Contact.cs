// Stand-in for tainicom.Aether.Physics2D.Dynamics.Contacts.Contact, written from the engine's
// callers (AetherPhysicsService walks World.ContactList and reads touching pairs;
// WidgetDrawAetherPhysicsService reads Manifold).
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Collision;
using tainicom.Aether.Physics2D.Common;

namespace tainicom.Aether.Physics2D.Dynamics.Contacts
{
    /// <summary>
    /// A pair of fixtures whose boxes are close: one polygon with another, or one edge of a loop
    /// (always fixture A) with a polygon. Contacts sit in a circular list whose head
    /// (World.ContactList) is not a contact itself; the newest contact comes first after it.
    /// </summary>
    public class Contact
    {
        private Contact next;
        private Contact previous;

        internal readonly int ChildIndex;

        /// <summary>
        /// False after an OnCollision handler returned false; the pair then passes through each
        /// other until they stop touching.
        /// </summary>
        internal bool Enabled;

        internal bool Visited;

        /// <summary>
        /// Creates the head of a contact list, which points to itself.
        /// </summary>
        internal Contact()
        {
            next = this;
            previous = this;
        }

        internal Contact(Fixture fixtureA, Fixture fixtureB, int childIndex)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
            ChildIndex = childIndex;
            Enabled = true;
        }

        public Contact Next
        {
            get
            {
                return next;
            }
        }

        public Fixture FixtureA { get; }

        public Fixture FixtureB { get; }

        /// <summary>
        /// True while the two shapes touch or overlap (sensors: overlap).
        /// </summary>
        public bool IsTouching { get; internal set; }

        /// <summary>
        /// The touching points of the last step; PointCount is 0 while not touching.
        /// </summary>
        public Manifold Manifold { get; internal set; }

        /// <summary>
        /// World normal, pointing from fixture A to fixture B (exactly axis-aligned for boxes and
        /// axis-aligned edges), and the world contact points.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            Manifold manifold = Manifold;
            normal = manifold.Normal;
            points = manifold.Points;
        }

        internal void InsertAfter(Contact head)
        {
            next = head.next;
            previous = head;
            head.next.previous = this;
            head.next = this;
        }

        internal void Unlink()
        {
            // The removed contact keeps its own links, so a walk standing on it still reaches
            // the rest of the list.
            previous.next = next;
            next.previous = previous;
        }
    }
}

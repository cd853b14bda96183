// Stand-in for tainicom.Aether.Physics2D.Dynamics.Body, written from the engine's callers
// (AetherPhysicsService pushes position, velocity, rotation, damping and force each frame and
// reads them back; WidgetDrawAetherPhysicsService draws bodies).
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Collision.Shapes;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace tainicom.Aether.Physics2D.Dynamics
{
    /// <summary>
    /// A rigid body carrying fixtures. Bodies here never spin on their own: Rotation changes only
    /// when it is set, which keeps box contacts axis-aligned.
    /// </summary>
    public class Body
    {
        private readonly List<Fixture> fixtures;
        private Vector2 linearVelocity;

        internal World World;
        internal readonly int Id;

        /// <summary>
        /// Position at the start of the current sub-step; tells from which side a contact came.
        /// </summary>
        internal Vector2 PreviousPosition;

        internal Vector2 Force;

        internal Body(World world, int id, Vector2 position, float rotation, BodyType bodyType)
        {
            World = world;
            Id = id;
            Position = position;
            PreviousPosition = position;
            Rotation = rotation;
            BodyType = bodyType;
            fixtures = new List<Fixture>();
        }

        public BodyType BodyType { get; }

        public object Tag { get; set; }

        /// <summary>
        /// Kept for the callers; every body here keeps its rotation during a step.
        /// </summary>
        public bool FixedRotation { get; set; }

        /// <summary>
        /// World position of the body origin; fixture vertices are relative to it.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// Angle in radians, counter-clockwise.
        /// </summary>
        public float Rotation { get; set; }

        /// <summary>
        /// Velocity in units per second. A static body keeps zero.
        /// </summary>
        public Vector2 LinearVelocity
        {
            get
            {
                return linearVelocity;
            }
            set
            {
                if (BodyType != BodyType.Static)
                {
                    linearVelocity = value;
                }
            }
        }

        /// <summary>
        /// Each step scales the velocity by 1 / (1 + dt * LinearDamping).
        /// </summary>
        public float LinearDamping { get; set; }

        /// <summary>
        /// Sum of density times area over the polygon fixtures. Static and kinematic bodies have
        /// 0; a dynamic body without any area has 1.
        /// </summary>
        public float Mass
        {
            get
            {
                if (BodyType != BodyType.Dynamic)
                {
                    return 0f;
                }
                float mass = 0f;
                foreach (Fixture fixture in fixtures)
                {
                    mass += fixture.Shape.Density * fixture.Shape.Area;
                }
                return mass > 0f ? mass : 1f;
            }
        }

        internal float InverseMass
        {
            get
            {
                return BodyType == BodyType.Dynamic ? 1f / Mass : 0f;
            }
        }

        /// <summary>
        /// Bodies here never sleep.
        /// </summary>
        public bool Awake
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Bodies here are always part of the simulation while in the world.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// World position of the centre of mass of the polygon fixtures; the body position when
        /// they have no area.
        /// </summary>
        public Vector2 WorldCenter
        {
            get
            {
                float mass = 0f;
                Vector2 weighted = Vector2.Zero;
                foreach (Fixture fixture in fixtures)
                {
                    float m = fixture.Shape.Density * fixture.Shape.Area;
                    mass += m;
                    weighted += fixture.Shape.Centroid * m;
                }
                if (mass <= 0f)
                {
                    return Position;
                }
                return LocalToWorld(weighted / mass, Position);
            }
        }

        public List<Fixture> FixtureList
        {
            get
            {
                return fixtures;
            }
        }

        /// <summary>
        /// Raised when any fixture of this body starts touching another fixture; sender is this
        /// body's fixture.
        /// </summary>
        public event OnCollisionEventHandler OnCollision;

        /// <summary>
        /// Adds a force (through the centre of mass) for the next step only.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            if (BodyType == BodyType.Dynamic)
            {
                Force += force;
            }
        }

        public void Add(Fixture fixture)
        {
            if (fixture.Body == this)
            {
                return;
            }
            if (fixture.Body != null)
            {
                fixture.Body.Remove(fixture);
            }
            fixture.Body = this;
            fixtures.Add(fixture);
        }

        /// <summary>
        /// Takes the fixture off this body and ends its contacts.
        /// </summary>
        public void Remove(Fixture fixture)
        {
            if (fixture.Body != this)
            {
                return;
            }
            World?.DestroyContacts(fixture);
            fixtures.Remove(fixture);
            fixture.Body = null;
        }

        /// <summary>
        /// Adds a closed loop of two-sided edges through <paramref name="vertices"/> (body-local;
        /// the last joins the first). The list is copied.
        /// </summary>
        public Fixture CreateLoopShape(Vertices vertices)
        {
            Fixture fixture = new Fixture(new ChainShape(vertices));
            Add(fixture);
            return fixture;
        }

        internal bool RaiseOnCollision(Fixture sender, Fixture other, Contact contact)
        {
            bool keep = true;
            if (OnCollision != null)
            {
                foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                {
                    keep &= handler(sender, other, contact);
                }
            }
            return keep;
        }

        internal Vector2 LocalToWorld(Vector2 local, Vector2 bodyPosition)
        {
            if (Rotation == 0f)
            {
                return local + bodyPosition;
            }
            float cos = MathF.Cos(Rotation);
            float sin = MathF.Sin(Rotation);
            return new Vector2(cos * local.X - sin * local.Y, sin * local.X + cos * local.Y) + bodyPosition;
        }
    }
}

// Stand-in for tainicom.Aether.Physics2D.Dynamics.World, written from the engine's callers
// (AetherPhysicsService: one world with zero gravity, stepped with the frame's elapsed time;
// the raycast handler; the debug drawer). A small physics of its own: forces and damping move
// the bodies, boxes and loop edges are kept apart with exact axis-aligned normals, sensors
// pass through but are reported.
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Collision;
using tainicom.Aether.Physics2D.Collision.Shapes;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace tainicom.Aether.Physics2D.Dynamics
{
    /// <summary>
    /// Holds the bodies and the contacts between their fixtures.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Boxes this close count as near: their contact is kept in the list, touching or not.
        /// </summary>
        private const float NearMargin = 0.1f;

        /// <summary>
        /// Passes over the contacts in each sub-step.
        /// </summary>
        private const int SolverIterations = 4;

        private const int MaxSubSteps = 64;

        /// <summary>
        /// Approach speed below which restitution is ignored, so resting bodies do not jitter.
        /// </summary>
        private const float RestitutionThreshold = 0.5f;

        private readonly Vector2 gravity;
        private readonly List<Body> bodies;
        private readonly Contact contactHead;
        private readonly Dictionary<(Fixture, Fixture, int), Contact> contacts;
        private readonly List<(Fixture A, Fixture B, int Child)> pairs;
        private readonly List<Contact> begun;
        private int nextBodyId;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
            bodies = new List<Body>();
            contactHead = new Contact();
            contacts = new Dictionary<(Fixture, Fixture, int), Contact>();
            pairs = new List<(Fixture A, Fixture B, int Child)>();
            begun = new List<Contact>();
        }

        public List<Body> BodyList
        {
            get
            {
                return bodies;
            }
        }

        /// <summary>
        /// Head of the circular contact list. It is no contact itself: a walk starts at
        /// ContactList.Next and stops on coming back to ContactList.
        /// </summary>
        public Contact ContactList
        {
            get
            {
                return contactHead;
            }
        }

        public Body CreateBody(Vector2 position, float rotation, BodyType bodyType)
        {
            Body body = new Body(this, ++nextBodyId, position, rotation, bodyType);
            bodies.Add(body);
            return body;
        }

        /// <summary>
        /// Takes the body out of the world and ends its contacts.
        /// </summary>
        public void Remove(Body body)
        {
            if (body.World != this)
            {
                return;
            }
            foreach (Fixture fixture in body.FixtureList)
            {
                DestroyContacts(fixture);
            }
            bodies.Remove(body);
            body.World = null;
        }

        /// <summary>
        /// Advances the world by <paramref name="dt"/> seconds: applies gravity, the forces given
        /// since the last step and damping, moves the bodies in sub-steps short enough that a box
        /// cannot jump over an edge, keeps solid fixtures apart, then updates the contact list.
        /// </summary>
        public void Step(float dt)
        {
            if (dt > 0f)
            {
                IntegrateVelocities(dt);

                int subSteps = CountSubSteps(dt);
                float h = dt / subSteps;
                for (int s = 0; s < subSteps; s++)
                {
                    foreach (Body body in bodies)
                    {
                        body.PreviousPosition = body.Position;
                        if (body.BodyType != BodyType.Static)
                        {
                            body.Position += body.LinearVelocity * h;
                        }
                    }

                    CollectPairs(0f);
                    for (int i = 0; i < SolverIterations; i++)
                    {
                        if (!SolvePairs())
                        {
                            break;
                        }
                    }
                }
            }

            foreach (Body body in bodies)
            {
                body.Force = Vector2.Zero;
            }

            UpdateContacts();
        }

        /// <summary>
        /// Reports every fixture whose box overlaps <paramref name="aabb"/> until the callback
        /// returns false.
        /// </summary>
        public void QueryAABB(QueryReportFixtureDelegate callback, ref AABB aabb)
        {
            foreach (Body body in bodies.ToArray())
            {
                foreach (Fixture fixture in body.FixtureList.ToArray())
                {
                    if (fixture.ComputeAABB(body.Position).Overlaps(aabb, 0f) && !callback(fixture))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Casts the segment from <paramref name="point1"/> to <paramref name="point2"/> and
        /// reports each polygon box and loop edge it crosses (a ray starting inside a box does not
        /// report that box). The callback's return value shortens, stops or keeps the ray.
        /// </summary>
        public void RayCast(RayCastReportFixtureDelegate callback, Vector2 point1, Vector2 point2)
        {
            float maxFraction = 1f;
            Vector2 direction = point2 - point1;
            foreach (Body body in bodies.ToArray())
            {
                foreach (Fixture fixture in body.FixtureList.ToArray())
                {
                    for (int child = 0; child < fixture.ChildCount; child++)
                    {
                        bool hit;
                        float fraction;
                        Vector2 normal;
                        if (fixture.Shape is ChainShape)
                        {
                            fixture.GetWorldEdge(child, body.Position, out Vector2 start, out Vector2 end);
                            hit = RayEdge(point1, direction, start, end, maxFraction, out fraction, out normal);
                        }
                        else
                        {
                            hit = RayBox(point1, direction, fixture.ComputeAABB(body.Position), maxFraction, out fraction, out normal);
                        }
                        if (!hit)
                        {
                            continue;
                        }

                        float answer = callback(fixture, point1 + direction * fraction, normal, fraction);
                        if (answer == 0f)
                        {
                            return;
                        }
                        if (answer > 0f && answer < maxFraction)
                        {
                            maxFraction = answer;
                        }
                    }
                }
            }
        }

        internal void DestroyContacts(Fixture fixture)
        {
            List<(Fixture, Fixture, int)> keys = new List<(Fixture, Fixture, int)>();
            foreach (KeyValuePair<(Fixture, Fixture, int), Contact> entry in contacts)
            {
                if (entry.Key.Item1 == fixture || entry.Key.Item2 == fixture)
                {
                    keys.Add(entry.Key);
                }
            }
            foreach ((Fixture, Fixture, int) key in keys)
            {
                contacts[key].Unlink();
                contacts.Remove(key);
            }
        }

        private void IntegrateVelocities(float dt)
        {
            foreach (Body body in bodies)
            {
                if (body.BodyType != BodyType.Dynamic)
                {
                    continue;
                }
                Vector2 velocity = body.LinearVelocity;
                velocity += dt * (gravity + body.InverseMass * body.Force);
                velocity *= 1f / (1f + dt * body.LinearDamping);
                body.LinearVelocity = velocity;
            }
        }

        /// <summary>
        /// Enough sub-steps that no moving body goes further in one than half the smallest
        /// half-size of any dynamic box.
        /// </summary>
        private int CountSubSteps(float dt)
        {
            float smallest = float.MaxValue;
            float fastest = 0f;
            foreach (Body body in bodies)
            {
                if (body.BodyType == BodyType.Static)
                {
                    continue;
                }
                fastest = Math.Max(fastest, body.LinearVelocity.Length() * dt);
                if (body.BodyType != BodyType.Dynamic)
                {
                    continue;
                }
                foreach (Fixture fixture in body.FixtureList)
                {
                    if (fixture.Shape is PolygonShape && !fixture.IsSensor)
                    {
                        AABB box = fixture.ComputeAABB(body.Position);
                        Vector2 size = box.UpperBound - box.LowerBound;
                        smallest = Math.Min(smallest, Math.Min(size.X, size.Y) * 0.5f);
                    }
                }
            }
            if (smallest == float.MaxValue || fastest == 0f)
            {
                return 1;
            }
            float allowed = Math.Max(smallest * 0.5f, 0.001f);
            return (int)Math.Clamp(MathF.Ceiling(fastest / allowed), 1f, MaxSubSteps);
        }

        /// <summary>
        /// Lists the fixture pairs whose boxes are within <paramref name="margin"/>: one body at
        /// least dynamic, never two fixtures of one body. A loop edge is always A; between two
        /// polygons the older fixture is A.
        /// </summary>
        private void CollectPairs(float margin)
        {
            pairs.Clear();
            for (int i = 0; i < bodies.Count; i++)
            {
                Body first = bodies[i];
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    Body second = bodies[j];
                    if (first.BodyType != BodyType.Dynamic && second.BodyType != BodyType.Dynamic)
                    {
                        continue;
                    }
                    foreach (Fixture one in first.FixtureList)
                    {
                        foreach (Fixture other in second.FixtureList)
                        {
                            AddPairs(one, other, margin);
                        }
                    }
                }
            }
        }

        private void AddPairs(Fixture one, Fixture other, float margin)
        {
            bool oneIsChain = one.Shape is ChainShape;
            bool otherIsChain = other.Shape is ChainShape;
            if (oneIsChain && otherIsChain)
            {
                return;
            }

            Fixture a;
            Fixture b;
            if (oneIsChain || (!otherIsChain && one.Id < other.Id))
            {
                a = one;
                b = other;
            }
            else
            {
                a = other;
                b = one;
            }

            // Margin plus the sub-step's travel, so pairs that were apart at its start and met
            // during it are found.
            AABB boxB = Grow(b.ComputeAABB(b.Body.Position), b.ComputeAABB(b.Body.PreviousPosition));
            AABB boxA = Grow(a.ComputeAABB(a.Body.Position), a.ComputeAABB(a.Body.PreviousPosition));
            float reach = margin + Narrowphase.TouchMargin;
            if (!boxA.Overlaps(boxB, reach))
            {
                return;
            }
            if (a.Shape is ChainShape)
            {
                for (int child = 0; child < a.ChildCount; child++)
                {
                    a.GetWorldEdge(child, a.Body.Position, out Vector2 start, out Vector2 end);
                    AABB edge = new AABB(Vector2.Min(start, end), Vector2.Max(start, end));
                    if (edge.Overlaps(boxB, reach))
                    {
                        pairs.Add((a, b, child));
                    }
                }
            }
            else
            {
                pairs.Add((a, b, 0));
            }
        }

        private static AABB Grow(AABB one, AABB other)
        {
            return new AABB(Vector2.Min(one.LowerBound, other.LowerBound), Vector2.Max(one.UpperBound, other.UpperBound));
        }

        /// <summary>
        /// One pass over the listed pairs: pushes overlapping solid pairs apart (leaving a tiny
        /// overlap so they keep touching) and removes the approaching part of their velocity,
        /// with restitution and friction. Returns whether any pair still overlapped.
        /// </summary>
        private bool SolvePairs()
        {
            bool anyOverlap = false;
            foreach ((Fixture a, Fixture b, int child) in pairs)
            {
                if (a.IsSensor || b.IsSensor)
                {
                    continue;
                }
                if (contacts.TryGetValue((a, b, child), out Contact contact) && !contact.Enabled)
                {
                    continue;
                }
                if (!Narrowphase.Evaluate(a, child, b, out Manifold manifold) || manifold.Penetration <= Narrowphase.Allowance)
                {
                    continue;
                }

                Body bodyA = a.Body;
                Body bodyB = b.Body;
                float inverseA = bodyA.InverseMass;
                float inverseB = bodyB.InverseMass;
                float inverseSum = inverseA + inverseB;
                if (inverseSum == 0f)
                {
                    continue;
                }
                float shareA = inverseA / inverseSum;
                float shareB = inverseB / inverseSum;
                Vector2 normal = manifold.Normal;
                anyOverlap = true;

                float correction = manifold.Penetration - Narrowphase.Allowance;
                if (shareA > 0f)
                {
                    bodyA.Position -= normal * (correction * shareA);
                }
                if (shareB > 0f)
                {
                    bodyB.Position += normal * (correction * shareB);
                }

                Vector2 relative = bodyB.LinearVelocity - bodyA.LinearVelocity;
                float approach = Vector2.Dot(relative, normal);
                if (approach >= 0f)
                {
                    continue;
                }
                float restitution = Math.Max(a.Restitution, b.Restitution);
                if (-approach < RestitutionThreshold)
                {
                    restitution = 0f;
                }
                float change = -(1f + restitution) * approach;
                if (shareA > 0f)
                {
                    bodyA.LinearVelocity -= normal * (change * shareA);
                }
                if (shareB > 0f)
                {
                    bodyB.LinearVelocity += normal * (change * shareB);
                }

                // Coulomb friction along the face, limited by the normal change.
                Vector2 tangent = new Vector2(-normal.Y, normal.X);
                float slide = Vector2.Dot(bodyB.LinearVelocity - bodyA.LinearVelocity, tangent);
                float friction = MathF.Sqrt(a.Friction * b.Friction);
                float limit = friction * change;
                float tangentChange = Math.Clamp(-slide, -limit, limit);
                if (tangentChange != 0f)
                {
                    if (shareA > 0f)
                    {
                        bodyA.LinearVelocity -= tangent * (tangentChange * shareA);
                    }
                    if (shareB > 0f)
                    {
                        bodyB.LinearVelocity += tangent * (tangentChange * shareB);
                    }
                }
            }
            return anyOverlap;
        }

        /// <summary>
        /// Rebuilds the contact list from the bodies' places after the step: near pairs keep or
        /// get a contact (new ones first in the list), pairs no longer near lose it. Handlers of
        /// pairs that started touching are raised afterwards.
        /// </summary>
        private void UpdateContacts()
        {
            foreach (Contact contact in contacts.Values)
            {
                contact.Visited = false;
            }

            CollectPairs(NearMargin);
            begun.Clear();
            foreach ((Fixture a, Fixture b, int child) in pairs)
            {
                if (!contacts.TryGetValue((a, b, child), out Contact contact))
                {
                    contact = new Contact(a, b, child);
                    contact.InsertAfter(contactHead);
                    contacts.Add((a, b, child), contact);
                }
                contact.Visited = true;

                bool touching = Narrowphase.Evaluate(a, child, b, out Manifold manifold);
                if (touching)
                {
                    touching = a.IsSensor || b.IsSensor ? manifold.Penetration > 0f : manifold.Penetration > -Narrowphase.TouchMargin;
                }
                if (!touching)
                {
                    manifold = new Manifold();
                    contact.Enabled = true;
                }
                contact.Manifold = manifold;
                if (touching && !contact.IsTouching)
                {
                    begun.Add(contact);
                }
                contact.IsTouching = touching;
            }

            List<(Fixture, Fixture, int)> gone = null;
            foreach (KeyValuePair<(Fixture, Fixture, int), Contact> entry in contacts)
            {
                if (!entry.Value.Visited)
                {
                    gone ??= new List<(Fixture, Fixture, int)>();
                    gone.Add(entry.Key);
                }
            }
            if (gone != null)
            {
                foreach ((Fixture, Fixture, int) key in gone)
                {
                    contacts[key].Unlink();
                    contacts.Remove(key);
                }
            }

            foreach (Contact contact in begun)
            {
                Fixture a = contact.FixtureA;
                Fixture b = contact.FixtureB;
                if (a.Body == null || b.Body == null)
                {
                    continue;
                }
                bool keep = a.RaiseOnCollision(b, contact);
                keep &= b.RaiseOnCollision(a, contact);
                keep &= a.Body == null || a.Body.RaiseOnCollision(a, b, contact);
                keep &= b.Body == null || b.Body.RaiseOnCollision(b, a, contact);
                if (!keep)
                {
                    contact.Enabled = false;
                }
            }
        }

        private static bool RayBox(Vector2 origin, Vector2 direction, AABB box, float maxFraction, out float fraction, out Vector2 normal)
        {
            fraction = 0f;
            normal = Vector2.Zero;
            float enter = float.MinValue;
            float exit = float.MaxValue;
            Vector2 enterNormal = Vector2.Zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.X : origin.Y;
                float d = axis == 0 ? direction.X : direction.Y;
                float low = axis == 0 ? box.LowerBound.X : box.LowerBound.Y;
                float high = axis == 0 ? box.UpperBound.X : box.UpperBound.Y;
                if (d == 0f)
                {
                    if (o < low || o > high)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (low - o) / d;
                float t2 = (high - o) / d;
                float sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    enterNormal = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                }
                exit = Math.Min(exit, t2);
                if (enter > exit)
                {
                    return false;
                }
            }
            if (enter < 0f || enter > maxFraction)
            {
                return false;
            }
            fraction = enter;
            normal = enterNormal;
            return true;
        }

        private static bool RayEdge(Vector2 origin, Vector2 direction, Vector2 start, Vector2 end, float maxFraction, out float fraction, out Vector2 normal)
        {
            fraction = 0f;
            normal = Vector2.Zero;
            Vector2 edge = end - start;
            float denominator = direction.X * edge.Y - direction.Y * edge.X;
            if (denominator == 0f)
            {
                return false;
            }
            Vector2 offset = start - origin;
            float t = (offset.X * edge.Y - offset.Y * edge.X) / denominator;
            float u = (offset.X * direction.Y - offset.Y * direction.X) / denominator;
            if (t < 0f || t > maxFraction || u < 0f || u > 1f)
            {
                return false;
            }
            if (edge.X == 0f)
            {
                normal = new Vector2(direction.X > 0f ? -1f : 1f, 0f);
            }
            else if (edge.Y == 0f)
            {
                normal = new Vector2(0f, direction.Y > 0f ? -1f : 1f);
            }
            else
            {
                normal = Vector2.Normalize(new Vector2(-edge.Y, edge.X));
                if (Vector2.Dot(normal, direction) > 0f)
                {
                    normal = -normal;
                }
            }
            fraction = t;
            return true;
        }
    }
}

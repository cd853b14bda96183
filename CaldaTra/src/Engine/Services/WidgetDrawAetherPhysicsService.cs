/*
 * Draws debug widgets for the Aether physics world while Engine.DrawColliderWidgets is set. It
 * draws each body's fixture outlines in a color that reflects the body's state, plus velocity
 * arrows, body-origin and center-of-mass markers, and the recorded contact points. Service looks
 * up the AetherPhysicsService on first use and drops the reference when widgets are turned off.
 * PreSolve fills a fixed 2048-entry contact buffer, and Service draws that buffer and then empties
 * it at the end of every pass. A point therefore appears only if PreSolve recorded it before the
 * next Service call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Physics;
using tainicom.Aether.Physics2D.Collision;
using tainicom.Aether.Physics2D.Collision.Shapes;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CaldaTra.Engine.Services;

public class WidgetDrawAetherPhysicsService : BaseService
{
    /// <summary>
    /// Looked up in Service while widgets are on and set back to null when they are off, so the
    /// lookup runs again after widgets are re-enabled.
    /// </summary>
    private AetherPhysicsService physicsService;

    private int TEMP_OLD_COUNT;
    /// <summary>
    /// Count of valid entries in _points: PreSolve increments it and Service resets it to zero
    /// after drawing.
    /// </summary>
    private int _pointCount;

    /// <summary>
    /// Fixed buffer of MaxContactPoints entries; once it is full, PreSolve drops further points for
    /// that pass instead of growing it.
    /// </summary>
    private WidgetDrawAetherPhysicsService.ContactPoint[] _points = new WidgetDrawAetherPhysicsService.ContactPoint[2048];

    private const int MaxContactPoints = 2048;

    /// <summary>
    /// Colors chosen by DrawBody, given as float RGB components in the 0..1 range.
    /// </summary>
    public Color DefaultShapeColor = new Color(0.900f, 0.700f, 0.700f);
    public Color InactiveShapeColor = new Color(0.500f, 0.500f, 0.300f);
    public Color KinematicShapeColor = new Color(0.500f, 0.500f, 0.900f);
    public Color SleepingShapeColor = new Color(0.600f, 0.600f, 0.600f);
    public Color StaticShapeColor = new Color(0.500f, 0.900f, 0.500f);

    public WidgetDrawAetherPhysicsService(int PassPriority, ISystemProvider systemProvider) : base("WidgetDrawAetherPhysicsService", PassPriority, systemProvider)
    {
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        base.Service(Engine, time);

        IGraphicsSystem system = Engine.GetSystem<IGraphicsSystem>();

        if (Engine.DrawColliderWidgets)
        {
            if (physicsService == null)
            {
                physicsService = Engine.GetSystem<IServiceManagerSystem>().GetService<AetherPhysicsService>();
            }

            foreach (var item in physicsService.PhysicsWorld.BodyList)
            {
                DrawBody(Engine, item);
            }

            for (int i = 0; i < _pointCount; i++)
            {
                WidgetDrawAetherPhysicsService.ContactPoint v = _points[i];
                // Added points get a green circle and persisting points a blue one; points in any
                // other state get no circle but still get the arrow and line below.
                if (v.State == PointState.Add)
                {
                    Engine.Graphics.PrimitiveDraw.QueueCircle(new Vector3(v.Position.X, v.Position.Y, 1f), 0.100f, 16, new Color(0.30f, 0.95f, 0.30f), false);
                }
                else if (v.State == PointState.Persist)
                {
                    Engine.Graphics.PrimitiveDraw.QueueCircle(new Vector3(v.Position.X, v.Position.Y, 1f), 0.100f, 16, new Color(0.30f, 0.30f, 0.95f), false);
                }
                // The arrow runs from the point along the normal at full length, and the line runs
                // 0.3 of the normal at z = 1; e.g. point (2,1) with normal (0,1) gives an arrow to
                // (2,2) and a line to (2,1.3).
                Engine.Graphics.PrimitiveDraw.QueueArrow(new Vector3(v.Position.X, v.Position.Y, 0), new Vector3(v.Position.X + v.Normal.X, v.Position.Y + v.Normal.Y, 0), 0.4f, 0.4f, Color.DarkMagenta, false);

                Vector2 p1 = v.Position;
                Vector2 p2 = p1 + 0.3f * v.Normal;
                Engine.Graphics.PrimitiveDraw.QueueLine(new Vector3(p1.X, p1.Y, 1f), new Vector3(p2.X, p2.Y, 1f), new Color(0.40f, 0.90f, 0.40f), false);
            }

            Engine.Input.RawKeyboard.Pressed(Keys.Q);
        }
        else
        {
            if (physicsService != null)
            {
                physicsService = null;
            }
        }

        // Runs whether or not widgets were drawn, so contacts collected while widgets are off are
        // discarded every pass.
        _pointCount = 0;
    }

    /// <summary>
    /// Records the world-space points of a touching contact, together with the contact's shared
    /// normal and each point's state. The state comes from comparing the old manifold with the new
    /// one, and state2 holds the states for the new manifold.
    /// </summary>
    private void PreSolve(Contact contact, ref Manifold oldManifold)
    {
        Manifold manifold = contact.Manifold;
        if (manifold.PointCount == 0)
        {
            return;
        }

        Fixture fixtureA = contact.FixtureA;
        FixedArray2<PointState> state;
        FixedArray2<PointState> state2;
        Collision.GetPointStates(out state, out state2, ref oldManifold, ref manifold);

        FixedArray2<Vector2> points;
        Vector2 normal;
        contact.GetWorldManifold(out normal, out points);

        // Bounded both by the manifold's point count, which is at most two in a FixedArray2, and
        // by the buffer capacity.
        for (int i = 0; i < manifold.PointCount && _pointCount < 2048; ++i)
        {
            if (fixtureA == null)
            {
                _points[i] = default(ContactPoint);
            }

            // ContactPoint is a struct, so the code edits a copy and writes it back to the slot.
            WidgetDrawAetherPhysicsService.ContactPoint cp = _points[_pointCount];
            cp.Position = points[i];
            cp.Normal = normal;
            cp.State = state2[i];
            _points[_pointCount] = cp;

            ++_pointCount;
        }
    }

    private void DrawBody(EngineInstance engine, Body toDraw)
    {
        // Checks run in order of precedence: disabled, then static, then kinematic, then sleeping;
        // an enabled, awake, dynamic body keeps DefaultShapeColor. E.g. a disabled static body
        // gets InactiveShapeColor.
        Color color = DefaultShapeColor;

        if (!toDraw.Enabled)
        {
            color = InactiveShapeColor;
        }
        else if (toDraw.BodyType == BodyType.Static)
        {
            color = StaticShapeColor;
        }
        else if (toDraw.BodyType == BodyType.Kinematic)
        {
            color = KinematicShapeColor;
        }
        else if (!toDraw.Awake)
        {
            color = SleepingShapeColor;
        }

        foreach (var item in toDraw.FixtureList)
        {
            DrawFixture(engine, toDraw, item, color);
        }
    }

    private void DrawFixture(
        EngineInstance engine,
        Body body,
        Fixture toDraw,
        Color color)
    {
        // Only polygon and chain shapes are handled; any other shape throws NotSupportedException,
        // which ends that Service pass.
        if (toDraw.Shape is PolygonShape)
        {
            DrawPolygonShape(engine, body, toDraw, toDraw.Shape as PolygonShape, color);

            return;
        }

        if (toDraw.Shape is ChainShape)
        {
            DrawChainShape(engine, body, toDraw.Shape as ChainShape, color);

            return;
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Rotates each local vertex by the body rotation and then translates it by the body position;
    /// edges are arrows, so they show the vertex order, and the last arrow closes the loop back to
    /// the first vertex.
    /// </summary>
    private void DrawPolygonShape(EngineInstance engine, Body body, Fixture fixture, PolygonShape shape, Color color)
    {
        int vertexCount = shape.Vertices.Count;

        if (vertexCount > 1)
        {
            float rotation = body.Rotation;
            Matrix t = Matrix.CreateRotationZ(rotation);

            Vector2 v0 = Vector2.Transform(shape.Vertices[0], t) + body.Position;
            Vector2 v2 = v0;
            for (int i = 1; i < vertexCount; i++)
            {
                Vector2 v1 = shape.Vertices[i];
                Vector2 v = Vector2.Transform(v1, t) + body.Position;

                engine.Graphics.PrimitiveDraw.QueueArrow(new Vector3(v2.X, v2.Y, 1f), new Vector3(v.X, v.Y, 1f), 0.200f, 0.200f, color, false);
                v2 = v;
            }

            engine.Graphics.PrimitiveDraw.QueueArrow(new Vector3(v2.X, v2.Y, 1f), new Vector3(v0.X, v0.Y, 1f), 0.200f, 0.200f, color, false);
        }

        // With scale at 1, the arrow from the body position is one world unit long per unit of
        // linear velocity.
        if (body.BodyType != BodyType.Static)
        {
            Vector3 line2 = new Vector3(body.Position.X, body.Position.Y, 1f);
            Vector2 vel = body.LinearVelocity;
            float scale = 1f;
            vel *= scale;
            Vector3 line1 = new Vector3(vel.X, vel.Y, 1f);
            engine.Graphics.PrimitiveDraw.QueueArrow(line2, line1 + line2, 0.200f, 0.200f, Color.Red, false);
        }

        Vector3 center = new Vector3(body.Position.X, body.Position.Y, 1f);
        Vector3 actual = new Vector3(body.WorldCenter.X, body.WorldCenter.Y, 1f);

        // White marks the body origin and yellow the world center of mass; the two circles overlap
        // when the mass center lies at the origin.
        engine.Graphics.PrimitiveDraw.QueueCircle(center, 0.200f, 8, Color.White, false);
        engine.Graphics.PrimitiveDraw.QueueCircle(actual, 0.200f, 8, Color.Yellow, false);
    }

    /// <summary>
    /// Uses the same transform and arrow loop as DrawPolygonShape, including the closing edge from
    /// the last vertex to the first.
    /// </summary>
    private void DrawChainShape(EngineInstance engine, Body body, ChainShape shape, Color color)
    {
        int vertexCount = shape.Vertices.Count;

        if (vertexCount > 1)
        {
            float rotation = body.Rotation;
            Matrix t = Matrix.CreateRotationZ(rotation);

            Vector2 v0 = Vector2.Transform(shape.Vertices[0], t) + body.Position;
            Vector2 v2 = v0;
            for (int i = 1; i < vertexCount; i++)
            {
                Vector2 v1 = shape.Vertices[i];
                Vector2 v = Vector2.Transform(v1, t) + body.Position;

                engine.Graphics.PrimitiveDraw.QueueArrow(new Vector3(v2.X, v2.Y, 1f), new Vector3(v.X, v.Y, 1f), 0.200f, 0.200f, color, false);
                v2 = v;
            }

            engine.Graphics.PrimitiveDraw.QueueArrow(new Vector3(v2.X, v2.Y, 1f), new Vector3(v0.X, v0.Y, 1f), 0.200f, 0.200f, color, false);
        }
    }

    /// <summary>
    /// Value type, so reading an element of _points yields a copy.
    /// </summary>
    private struct ContactPoint
    {
        public Vector2 Normal;
        public Vector2 Position;
        public PointState State;
    }
}

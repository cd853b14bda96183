// Stand-in for tainicom.Aether.Physics2D.Dynamics.BodyType and the callback delegate types of
// World and Body/Fixture, written from the engine's callers (AetherPhysicsService,
// AetherPhysicsQueryCallbackHandler, AetherRaycastColliderFilterCallbackHandler,
// WidgetDrawAetherPhysicsService).
using Microsoft.Xna.Framework;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace tainicom.Aether.Physics2D.Dynamics
{
    /// <summary>
    /// How a body moves: static bodies never move, kinematic bodies move by their velocity only
    /// and push others without being pushed, dynamic bodies take forces and collisions.
    /// </summary>
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }

    /// <summary>
    /// Called when two fixtures start touching. <paramref name="sender"/> is the fixture (or a
    /// fixture of the body) the handler is attached to. Returning false turns the contact's
    /// response off until the two stop touching.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture sender, Fixture other, Contact contact);

    /// <summary>
    /// Called by World.QueryAABB for each fixture whose box overlaps the query box; return false
    /// to stop the query.
    /// </summary>
    public delegate bool QueryReportFixtureDelegate(Fixture fixture);

    /// <summary>
    /// Called by World.RayCast for each fixture the segment crosses, with the hit point, the
    /// surface normal there and the fraction of the segment. Return -1 to ignore the hit, 0 to
    /// stop, a fraction to shorten the ray to it, or 1 to go on with the full ray.
    /// </summary>
    public delegate float RayCastReportFixtureDelegate(Fixture fixture, Vector2 point, Vector2 normal, float fraction);
}

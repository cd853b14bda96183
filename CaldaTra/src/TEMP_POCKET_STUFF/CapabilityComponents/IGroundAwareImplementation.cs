/*
 * Declares input button kinds and a ground-detection contract. An implementation is bound to an
 * entity and system provider through Initialize, is advanced through Update, and reports
 * IsGrounded and IsInitialized.
 */
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using ProtoBuf;

namespace CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents
{
    public enum ButtonPress
    {
        Left,
        Right,
        Up,
        Down,
        Jump,
        Shoot
    }

    /// <summary>
    /// The ProtoInclude tags 10 and 11 mark which concrete type protobuf-net writes, so changing a
    /// tag breaks data already serialized.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10, typeof(GroundAwareImplementationSimpleCollider))]
    [ProtoInclude(11, typeof(GroundAwareImplementerAetherRaycast))]
    public interface IGroundAwareImplementation
    {
        bool IsGrounded { get; }
        bool IsInitialized { get; }

        void Initialize(EntityBase entity, ISystemProvider systemProvider);
        void Update(GameTime time);
    }
}

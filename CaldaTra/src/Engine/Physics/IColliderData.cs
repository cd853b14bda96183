using QuadTrees;
using CaldaTra.Engine.Physics.Partitioning;

namespace CaldaTra.Engine.Physics
{
    /// <summary>
    /// Interface for the data and properties that make up a collider/collider set.
    /// Alone, it does not contain the actual set of colliders to check against.
    ///
    /// Typically would be implemented by individual colliders or collider containers.
    /// </summary>
    public interface IColliderData
    {
        /// <summary>
        /// Static colliders are treated as immovable.
        /// </summary>
        public bool IsStatic { get; set; }
        /// <summary>
        /// Trigger colliders report overlaps without a physical response.
        /// </summary>
        public bool IsTrigger { get; set; }
        /// <summary>
        /// Restitution is bounciness, usually in the 0 to 1 range.
        /// </summary>
        public float Restitution { get; set; }
        public float Friction { get; set; }
        /// <summary>
        /// An axis-aligned box, used for broad-phase lookups such as the quad tree.
        /// </summary>
        public RectangleF FlatBoundingBox { get; }
        public ColliderType ColliderType { get; }
    }
}

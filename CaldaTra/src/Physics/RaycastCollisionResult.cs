namespace CaldaTra.Physics
{
	using Microsoft.Xna.Framework;
	using CaldaTra.Engine.Physics;

    /// <summary>
    /// Governs the result of a raycast
    /// </summary>
    public struct RaycastCollisionResult<T> where T : IComponentCollider
    {
        /// <summary>
        /// Gets or sets the result of the raycast.
        /// </summary>
        public T Result { get; set; }

        /// <summary>
        /// Gets or sets the raycast collisionpoint.
        /// </summary>
        public Vector2 Point { get; set; }

        /// <summary>
        /// Gets or sets the normal of the line which contains the two points from which the intersection occurred.
        /// </summary>
        public Vector2 CollisionNormal { get; set; }

        /// <summary>
        /// Gets or sets a fractional fraction that the ray should continue (0 to 1)
        /// </summary>
        public float FractionalDistanceAlongRay { get; set; }
    }
}

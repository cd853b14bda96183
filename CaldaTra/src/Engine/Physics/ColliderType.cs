namespace CaldaTra.Engine.Physics
{
    /// <summary>
    /// Denotes the different possible primitive collider types.
    /// </summary>
    public enum ColliderType
    {
        /// <summary>
        /// Composite groups other colliders instead of being a single primitive.
        /// </summary>
        Line,
        Rectangle,
        Sphere,
        Composite
    }
}

/*
 * Lets tile data expose its collider's TileCollisionType.
 */
namespace CaldaTra.Engine.TilemapSystem
{
    public interface ITileColliderData
    {
        TileCollisionType CollisionType { get; }
    }

    /// <summary>
    /// Values run 0 to 2, so an unset field defaults to CompositeWithSelf.
    /// </summary>
    public enum TileCollisionType
    {
        CompositeWithSelf,
        CompositeWithAll,
        None
    }
}

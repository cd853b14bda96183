/*
 * Result of an overlap check; NoOverlap is the zero value, so it is also default(OverlapTypes).
 */
namespace CaldaTra.Engine.Physics
{
    public enum OverlapTypes
    {
        NoOverlap,
        PushAPositive,
        PushANegative
    }
}

/*
 * Contract for items stored in a quad tree; each must expose a RectangleF bounding box.
 */
using QuadTrees;

namespace CaldaTra.Engine.Physics.Partitioning
{
    public interface IQuadTreeContent
    {
        public RectangleF BoundingBox { get; }
    }
}

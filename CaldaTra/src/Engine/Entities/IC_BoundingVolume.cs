/*
 * Declares a read-only AABB property that exposes an implementer's BoundingVolume.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CaldaTra.Structures;

namespace CaldaTra.Engine.Entities
{
    public interface IC_BoundingVolume
    {
        BoundingVolume AABB { get; }
    }
}

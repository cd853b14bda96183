/*
 * Tile prototype carrying a list of tile ids for animation; it sets DefinesOwnRendering and
 * DefinesOwnCollision to false, so generic grid rendering and collision apply.
 */
using System.Collections.Generic;
using CaldaTra.Structures;
using ProtoBuf;

namespace CaldaTra.Engine.TilemapSystem.TileTypes
{
    [ProtoContract]
    public class SpriteAnimationTile : BaseTilePrototype
    {
        public List<uint> TilesForAnimation { get; set; }

        public SpriteAnimationTile() {
            DefinesOwnCollision = false;
            DefinesOwnRendering = false;

            TilesForAnimation = new List<uint>();
        }
    }
}

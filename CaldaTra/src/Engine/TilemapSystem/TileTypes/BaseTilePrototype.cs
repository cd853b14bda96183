using CaldaTra.Structures;
using ProtoBuf;

namespace CaldaTra.Engine.TilemapSystem.TileTypes
{
    /*
     * The unit id for tiles will be stored in other structs, there are two different conditions where we might stack a certain tile, the first is there are some default
     * types we strongly desire support for. So we start with those and just resolve values they support, the first is placed tiles, which are tiles that will be rendered normally
     * and collide in a normal way, the second is generated tiles, which still behave as tiles, but get there sprites, and potentially there wall types from generating off adjacency
     * as an example the generated wall types are probably super useful it means minimal settings can build walls for you. Obviously those types tie into the next way of stacking tiles
     * which is script tiles. There are perhaps an abundance of cases we wouldnt know about to be able to easily roll into supporting 
     */
    [ProtoContract]
    [ProtoInclude(50, typeof(SpriteTile))]
    [ProtoInclude(51, typeof(SpriteAnimationTile))]
    [ProtoInclude(52, typeof(RuleTile))]
    public abstract class BaseTilePrototype
    {
        /// <summary>
        /// Matches the 0 that TileMapTileData treats as "no calculated or overridden id".
        /// </summary>
        public const uint UnassignedTileId = 0;

        /// <summary>
        /// Subclass field numbers also start at 1. protobuf-net keeps them apart because each
        /// subtype is nested under its ProtoInclude number, so 50 to 52 must stay stable.
        /// </summary>
        [ProtoMember(1)]
        public uint TileId { get; set; }

        //visuals of this tile are handled by this tile type, exclude generic rendering for the grid
        public bool DefinesOwnRendering { get; set; }

        //collision of this tile is handled by this tile type, exclude generic collision for the grid
        public bool DefinesOwnCollision { get; set; }

        //When calculating the tile to be displayed certain types may look at the ids of the tiles around it to determine what tile to display
        //ie: we can have a normal ground tile, and a corner tile, and the corner tile type could calculate itself on the fly when it draws
        //to ensure it uses the ground tile - however these values will be calculated over time on the grid, so the in grid calculated tile will
        //update whenever a tile is placed or removed adjacent or within that layer to this tile
        public virtual uint CalculateTileForLocation(Vector2Int thisTilePosition, AutoTileMap map, AutoTileMapLayer layerToCheck, TilesetDefinition tileset) { return TileId; }
    }
}

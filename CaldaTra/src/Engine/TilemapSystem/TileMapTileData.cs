using CaldaTra.Structures;

namespace CaldaTra.Engine.TilemapSystem {
    public class TileMapTileData {
        public uint PlacedTileId { get; set; }

        //is the id of the tileid that is set per tile
        public uint CalculatedTileId { get; set; }

        //if this tile is overridden by a script, store the id of the tile it is overridden to here, tiles that have
        //overrides will no longer update over time, but any tiles around this tiles will check this tile as if it was a
        //calculated tile
        public uint OveriddenTileId { get; set; }

        //final id used for rendering the tile, based on the other values in this struct
        public uint RuntimeTileId { get; set; }

        /// <summary>
        /// An id of 0 means no override, so prototype id 0 can never be used as an override.
        /// </summary>
        public bool HasOveride {
            get {
                return OveriddenTileId != 0;
            }
        }

        public bool HasCalculated {
            get {
                return CalculatedTileId != 0;
            }
        }

        public TileMapTileData(uint placedId) {
            PlacedTileId = placedId;
            CalculatedTileId = 0;
            OveriddenTileId = 0;
            RuntimeTileId = 0;
        }

        /// <summary>
        /// Override wins over calculated, and calculated wins over placed. For example, calculated
        /// 0 and placed 3 give runtime 3.
        /// </summary>
        public void CalculateRuntime() {
            if (HasOveride) {
                RuntimeTileId = OveriddenTileId;
                return;
            }

            if (HasCalculated) {
                RuntimeTileId = CalculatedTileId;
                return;
            }

            RuntimeTileId = PlacedTileId;
        }
    }
}

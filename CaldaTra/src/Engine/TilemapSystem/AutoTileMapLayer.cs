/*
 * Holds one tile layer as a sparse map from grid position to TileMapTileData, with indexers that
 * return null for empty cells instead of throwing.
 */
using System.Collections.Generic;
using CaldaTra.Structures;

namespace CaldaTra.Engine.TilemapSystem {
    public class AutoTileMapLayer {
        public int LayerIndex { get; set; }

        //the dictionary holds the placed tiles in this layer, as well as the calculated tile information
        public Dictionary<Vector2Int, TileMapTileData> Tiles { get; set; }

        public AutoTileMapLayer() {
            Tiles = new Dictionary<Vector2Int, TileMapTileData>();
        }

        public AutoTileMapLayer(int layerIndex) : this() {
            LayerIndex = layerIndex;
            Tiles = new Dictionary<Vector2Int, TileMapTileData>();
        }

        public TileMapTileData this[Vector2Int gridPos] {
            get {
                TileMapTileData outData;
                // TryGetValue keeps a missing position from throwing; rule matching treats the
                // resulting null as an empty cell.
                if (!Tiles.TryGetValue(gridPos, out outData)) {
                    return null;
                }
                return outData;
            }
        }

        public TileMapTileData this[int x, int y] {
            get {
                Vector2Int gridPos = new Vector2Int(x, y);
                return this[gridPos];
            }
        }
    }
}

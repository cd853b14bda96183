using System;
using System.Collections.Generic;
using CaldaTra.Structures;
using CaldaTra.Engine.TilemapSystem.TileTypes;
namespace CaldaTra.Engine.TilemapSystem {
    //contains the data for what tile is placed where, it doesn't contain any information to the rendering of the tiles at all. the AutoTileMap uses Grid space to
    //select each tile. the map that renders the tiles takes an offset and a tile size to translate these grid coordinates into the renderable grid. This is because IMO
    //its easier to think in grid space than rendering coordinates.
    public class AutoTileMap {
        //the key is an integer, even though we will generally be passing in an enum to access the layers the Dictionary does not support retrieving by an enum
        //so we will cast the enum to an int (generally through an extension method) and use that
        public Dictionary<int, AutoTileMapLayer> TileLayers { get; set; }
        /// <summary>
        /// Resolves the placed ids in every layer to their prototypes when tiles are recalculated.
        /// </summary>
        public TilesetDefinition Tileset { get; set; }

        public AutoTileMap(TilesetDefinition tileset) {
            TileLayers = new Dictionary<int, AutoTileMapLayer>();
            Tileset = tileset;
        }

        /// <summary>
        /// Throws if the index is taken. Otherwise it overwrites the layer's own LayerIndex, so the
        /// dictionary key and LayerIndex always agree.
        /// </summary>
        public void AddLayer(int layerIndex, AutoTileMapLayer newLayer) {
            if (TileLayers.ContainsKey(layerIndex)) {
                throw new InvalidOperationException($"Can't add tile layer at {layerIndex} one already exists there");
            }

            TileLayers[layerIndex] = newLayer;
            newLayer.LayerIndex = layerIndex;
        }

        /// <summary>
        /// Returns null when either the layer or the tile is missing. Neighbour recalculation
        /// relies on this to skip empty cells.
        /// </summary>
        public TileMapTileData this[int layer, Vector2Int gridPos] {
            get {
                if (!TileLayers.TryGetValue(layer, out AutoTileMapLayer selectedLayer)) {
                    return null;
                }

                return selectedLayer[gridPos];
            }
        }

        public TileMapTileData this[int layer, int x, int y] {
            get {
                return this[layer, new Vector2Int(x, y)];
            }
        }

        public AutoTileMapLayer this[int layerIndex] {
            get {
                AutoTileMapLayer outLayer = null;
                if (!TileLayers.TryGetValue(layerIndex, out outLayer)) {
                    return null;
                }
                return outLayer;
            }
        }

        //check this if you're running into issues that the tiles only sometimes work when calculating the grid
        public TileMapTileData SetTile(int layer, int x, int y, BaseTilePrototype tilePrototype, bool recalculateSurrounding = true) {
            // Throws KeyNotFoundException if the layer was never added. Any tile already at this
            // cell is replaced, along with its override.
            TileMapTileData tileToSet = new TileMapTileData(tilePrototype.TileId);
            TileLayers[layer].Tiles[new Vector2Int(x, y)] = tileToSet;

            // The centre is included so the new tile calculates its own id together with its eight
            // neighbours.
            CalculateTileAndSurroundings(layer, x, y, true);

            return tileToSet;
        }

        //this doesn't actually place the tile, it calcualtes what the proper value would be if a tile was there. IMO the calculate tile operation could be offloaded
        //to callbacks, so you could set up what tiles to how/how much you wanted a tile to check, but IMO Its not quite complicated enough yet to worry about this
        public void CalculateTileAndSurroundings(int layer, int x, int y, bool includeCenter) {
            Vector2Int thisGridPos = new Vector2Int(x, y);

            Vector2Int[] loopSet = AdjacencyList;
            if (includeCenter) { loopSet = AdjacencyListAndCenter; }

            int totalLoops = loopSet.Length;
            for (int i = 0; i < totalLoops; i++) {
                Vector2Int gridPos = thisGridPos + loopSet[i];
                TileMapTileData existing = this[layer, gridPos];
                if (existing != null) {
                    // An overridden tile keeps its calculated id, but its runtime id is still
                    // refreshed below.
                    if (!existing.HasOveride) {
                        BaseTilePrototype tilePrototype = Tileset.GetTilePrototype(existing.PlacedTileId);

                        // GetTilePrototype throws if the placed id is not in the tileset.
                        uint newCalculatedTile = tilePrototype.CalculateTileForLocation(gridPos, this, TileLayers[layer], Tileset);

                        if (newCalculatedTile != existing.CalculatedTileId) {
                            existing.CalculatedTileId = newCalculatedTile;
                        }
                    }

                    existing.CalculateRuntime();
                }
            }
        }

        /// <summary>
        /// Returns null if the cell is empty. It throws if the layer does not exist.
        /// </summary>
        public TileMapTileData RemoveTile(int layer, int x, int y) {
            Vector2Int gridPos = new Vector2Int(x, y);

            TileMapTileData dataToErase;
            if (!TileLayers[layer].Tiles.TryGetValue(gridPos, out dataToErase)) {
                return null;
            }

            TileLayers[layer].Tiles.Remove(gridPos);

            // The centre is skipped because it is gone; only the eight neighbours are
            // re-evaluated.
            CalculateTileAndSurroundings(layer, x, y, false);

            return dataToErase;
        }

        #region STATIC_DATA
        /// <summary>
        /// These are offsets to the eight neighbours, starting with the y = 1 row. This list never
        /// includes the cell itself.
        /// </summary>
        public static readonly Vector2Int[] AdjacencyList = { new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1),
                                                                                                                                                    new Vector2Int(-1, 0), new Vector2Int(1, 0),
                                                                                                                                                    new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1) };

        /// <summary>
        /// These are the same eight offsets with (0,0) added last, so the centre is calculated
        /// after its neighbours.
        /// </summary>
        public static readonly Vector2Int[] AdjacencyListAndCenter = { new Vector2Int(-1, 1), new Vector2Int(0, 1), new Vector2Int(1, 1),
                                                                                                                                                    new Vector2Int(-1, 0), new Vector2Int(1, 0),
                                                                                                                                                    new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1),
                                                                                                                                                    new Vector2Int(0,0)};
        #endregion
    }
}

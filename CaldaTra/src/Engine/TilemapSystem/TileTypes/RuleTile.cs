/*
 * Picks a tile id for a cell by testing an ordered list of rule collections against the
 * neighbouring tiles in the layer; the first collection whose rules all hold supplies its
 * TilePrototypeId.
 */
using System.Collections.Generic;
using CaldaTra.Structures;
using ProtoBuf;

namespace CaldaTra.Engine.TilemapSystem.TileTypes {
    [ProtoContract]
    public class RuleTile : BaseTilePrototype {
        [ProtoMember(1)]
        public List<RuleCollectionToPrototypeIdPair> RuleCollectionTileMapping { get; set; }

        [ProtoMember(2)]
        public HashSet<uint> TileIdsToMatchWith { get; set; }

        public RuleTile() {
            DefinesOwnCollision = false;
            DefinesOwnRendering = false;

            RuleCollectionTileMapping = new List<RuleCollectionToPrototypeIdPair>();
            TileIdsToMatchWith = new HashSet<uint>();
        }

        //checks to see if the tiles match the ones listed in TileIdsToMatchWith with the according RuleTileRuleCollection in the RuleCollectionTileMapping
        public override uint CalculateTileForLocation(Vector2Int thisTilePosition, AutoTileMap map, AutoTileMapLayer layerToCheck, TilesetDefinition tileset) {
            // List order decides priority: the earliest matching pair wins, even if a later pair
            // would also match.
            for (int i = 0; i < RuleCollectionTileMapping.Count; i++) {
                RuleCollectionToPrototypeIdPair pair = RuleCollectionTileMapping[i];
                if (pair.TryMatch(thisTilePosition, map, layerToCheck, tileset, this.TileIdsToMatchWith)) {
                    return pair.TilePrototypeId;
                }
            }

            // With no match, or an empty list, 0 is returned; this clears the calculated tile, so
            // CalculateRuntime falls back to the placed id unless an override is set.
            return 0u;
        }
    }
}

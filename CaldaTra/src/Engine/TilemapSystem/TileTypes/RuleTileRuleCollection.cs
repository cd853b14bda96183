using System;
using System.Collections.Generic;
using CaldaTra.Structures;
using ProtoBuf;

namespace CaldaTra.Engine.TilemapSystem.TileTypes {
    [ProtoContract]
    public class RuleCollectionToPrototypeIdPair {
        //rule tile has a list of these, which have a list of rules to match to the tile surrounding this tile
        [ProtoMember(1)]
        public RuleTileRuleCollection RuleCollection { get; set; }

        [ProtoMember(2)]
        public uint TilePrototypeId { get; set; }

        public RuleCollectionToPrototypeIdPair() {
            RuleCollection = new RuleTileRuleCollection();
            TilePrototypeId = 0;
        }

        public RuleCollectionToPrototypeIdPair(uint prototypeId) {
            RuleCollection = new RuleTileRuleCollection();
            TilePrototypeId = prototypeId;
        }

        /// <summary>
        /// An empty rule list always matches. Every rule must match for the pair to match.
        /// </summary>
        public bool TryMatch(Vector2Int thisTilePosition, AutoTileMap map, AutoTileMapLayer layerToCheck, TilesetDefinition tileset, HashSet<uint> tileIdsToMatch) {
            //we could go through grid positions instead of tiles but we have to retrieve an object per grid position
            foreach (RuleTileRule ruleTileRule in RuleCollection.Rules) {
                if (!ruleTileRule.DoesMatch(thisTilePosition, layerToCheck, tileIdsToMatch)) {
                    return false;
                }
            }

            return true;
        }
    }

    public struct RuleTileRule {
        public Vector2Int Offset { get; set; }
        public RuleRequirement Requirement { get; set; }
        public uint RequirementTileId { get; set; }

        public RuleTileRule(Vector2Int offset, RuleRequirement requirement, uint requirementTileId) {
            Offset = offset;
            Requirement = requirement;
            RequirementTileId = requirementTileId;
        }

        /// <summary>
        /// Compares neighbours by placed id, not calculated or runtime id, so results do not depend
        /// on the order of recalculation.
        /// </summary>
        public bool DoesMatch(Vector2Int centerTile, AutoTileMapLayer layer, HashSet<uint> tileIdsToMatch) {
            if (Requirement == RuleRequirement.Ignore) { return true; }

            // An empty cell fails Match and passes NotMatch.
            TileMapTileData tileToCheck = layer[centerTile + Offset];

            if (Requirement == RuleRequirement.Match) {
                if (tileToCheck == null) {
                    return false;
                }
                return tileIdsToMatch.Contains(tileToCheck.PlacedTileId);
            } else if (Requirement == RuleRequirement.NotMatch) {
                if (tileToCheck == null) {
                    return true;
                }
                return !tileIdsToMatch.Contains(tileToCheck.PlacedTileId);
            }

            // Reached only for a RuleRequirement value other than Ignore, Match or NotMatch.
            throw new System.NotSupportedException(); //this is just to catch if someone adds a new member to the RuleRequirement enum
        }
    }

    [ProtoContract]
    public class RuleTileRuleCollection {
        [ProtoMember(1)]
        public List<RuleTileRule> Rules { get; set; }

        public RuleTileRuleCollection() {
            this.Rules = new List<RuleTileRule>();
        }

        //a generic way to see if a certain position on the grid matches a list of tiles
        public bool DoesMatch(Vector2Int centerTile, AutoTileMapLayer layer, HashSet<uint> tileIdsToMatch) {
            for (int i = 0; i < Rules.Count; i++) {
                if (!Rules[i].DoesMatch(centerTile, layer, tileIdsToMatch)) {
                    return false;
                }
            }

            return true;
        }
    }
}

using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Engine.TilemapSystem.TileTypes;

namespace CaldaTra.Engine.TilemapSystem {
    //tileset definition keeps track of prototypes for all the tiles. This system will have a number of different
    //tile types to start with, because we will have static tiles, animated tiles, and variable/reactive tiles that can change
    //depending on tiles around them
    //These tiles work with integer ids referring to their prototype, the actual state stored in a layer has a number of other
    //values to consider that are determined through the calculated and runtime values stored also in the layer
    [ProtoContract]
    public class TilesetDefinition : Serialization.ISerializableReferenceAsset {
        /// <summary>
        /// This has no ProtoMember, so it is not written when the tileset is saved.
        /// </summary>
        public ulong SerializedAssetId { get; set; }
        public Systems.ISystemProvider OriginSystemProvider { get; private set; }

        [ProtoMember(1)]
        public Dictionary<uint, BaseTilePrototype> TilePrototypes { get; set; }

        [ProtoMember(2)]
        public uint NextPrototypeId { get; set; }

        /// <summary>
        /// Ids start at 1 because 0 means unassigned or none in the tile data and prototypes.
        /// </summary>
        public TilesetDefinition() {
            TilePrototypes = new Dictionary<uint, BaseTilePrototype>();

            NextPrototypeId = 1;
        }

        /// <summary>
        /// Ids only grow, so they are never reused after a prototype is dropped. Any TileId the
        /// prototype already had is overwritten.
        /// </summary>
        public void AddTilePrototype(BaseTilePrototype prototypeToAdd) {
            TilePrototypes[NextPrototypeId] = prototypeToAdd;
            prototypeToAdd.TileId = NextPrototypeId;
            NextPrototypeId += 1;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id rather than returning null.
        /// </summary>
        public BaseTilePrototype GetTilePrototype(uint tileId) { return TilePrototypes[tileId]; }

        #region INTERFACE_IMPLEMENTATION
        public void AssembleUnloadGroup(HashSet<Serialization.ISerializableReferenceAsset> allToUnload) {
            //no referenced assets
        }

        public void RetrieveAllHandles(List<Referencing.ObjectHandle> allHandlesOwned) {
            //no referenced assets or handles
        }

        public void HandleAssetUnloaded() {
            //nothing to clean up
        }
        #endregion
    }
}

using CaldaTra.Structures;
using ProtoBuf;

namespace CaldaTra.Engine.TilemapSystem.TileTypes
{
    [ProtoContract]
    public class SpriteTile : BaseTilePrototype
    {
        [ProtoMember(1)]
        public ulong SpriteImageId { get; set; } //this should be a reference to a spriteimage, we will construct a 9-slice spriteinfo from the that image at runtime

        public SpriteTile() {
            // Sprite tiles take over both rendering and collision from the generic grid handling.
            DefinesOwnCollision = true;
            DefinesOwnRendering = true;
        }

        public SpriteTile(ulong spriteImageId) : this() {
            SpriteImageId = spriteImageId;
        }
    }
}

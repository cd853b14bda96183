/*
 * View model for one tile of a tilemap panel. It resolves the tile's sprite from its tileset and
 * fixes where the tile sits in a 13 by 13 panel. The image is loaded through the asset cache on
 * construction and again on each UpdateFromTileChange call, each time raising a change for
 * ImageToDraw.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.TilemapSystem;
using CaldaTra.Engine.TilemapSystem.TileTypes;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens
{
    public class TEMP_TileVM : BasePropertyChangeNotifier
    {
        public Vector2Int TileIndex { get; set; }
        private ObjectHandle<SpriteImage> imageToDraw;

        /// <summary>
        /// The panel is 13 tiles on each side; tile size and position below are fractions of it.
        /// </summary>
        public const int PanelTileWidth = 13;
        public const int PanelTileHeight = 13;
        public ObjectHandle<SpriteImage> ImageToDraw
        {
            get
            {
                return this.imageToDraw;
            }

            set
            {
                imageToDraw = value;
                NotifyPropertyChange("ImageToDraw");
            }
        }
        public float RelativeX { get; set; }
        public float RelativeY { get; set; }
        public float RelativeWidth { get; set; }
        public float RelativeHeight { get; set; }

        TileMapTileData data;
        TilesetDefinition tileset;
        IAssetCacheSystem assetCache;

        public TEMP_TileVM(Vector2Int tileIndex, TilesetDefinition tileset, TileMapTileData tileData, IAssetCacheSystem assetCache)
        {
            BaseTilePrototype prototype = tileset.TilePrototypes[tileData.RuntimeTileId];
            data = tileData;
            this.tileset = tileset;
            this.assetCache = assetCache;

            this.TileIndex = tileIndex;
            // The prototype must be a SpriteTile, or this cast throws.
            SpriteTile spriteTile = (SpriteTile)prototype;
            this.ImageToDraw = assetCache.LoadObject<SpriteImage>(spriteTile.SpriteImageId);


            RelativeWidth = 1f / PanelTileWidth;
            RelativeHeight = 1f / PanelTileHeight;

            // Example: tile (2, 3) gives X = 2/13 ≈ 0.154 and Y = -3/13 ≈ -0.231. Y is negated, so
            // higher rows sit further negative.
            RelativeX = tileIndex.X * RelativeWidth;
            RelativeY = -tileIndex.Y * RelativeHeight;
        }

        public void UpdateFromTileChange()
        {
            // Reads RuntimeTileId again from the stored tile data and reloads the sprite. The
            // ImageToDraw setter then notifies bound views.
            BaseTilePrototype prototype = tileset.TilePrototypes[data.RuntimeTileId];
            SpriteTile spriteTile = (SpriteTile)prototype;
            this.ImageToDraw = assetCache.LoadObject<SpriteImage>(spriteTile.SpriteImageId);
        }
    }
}

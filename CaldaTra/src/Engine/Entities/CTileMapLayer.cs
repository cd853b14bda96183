/*
 * Keeps one layer of a grid tile map as a component: a dictionary from cell index to tile handle,
 * plus the layer's name, grid size, per-cell world size and the bounds of its occupied cells, each
 * stored as a registered property. SetTile and RemoveTile change the dictionary, reparent or
 * remove the tile entity's transform, recompute the bounds and raise OnTileAdded or OnTileRemoved.
 * Cell (x, y) is centred at (x * size.X, y * size.Y) in the layer's local space, and
 * GetTileIndexForWorldPosition maps a point back to the nearest centre on each axis.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

using ProtoBuf;
using ProtoBuf.Meta;

using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Entities
{
    public class CTileMapLayer : ComponentBase
    {
        public CTileMapLayer(ISystemProvider systemProvider)
        : base(systemProvider)
        {
        }

        /// <summary>
        /// Writes straight into the property fields, so it expects InitializeProperties to have
        /// assigned them before this body runs. xTiles and yTiles are stored but SetTile does not
        /// limit tile indices to them.
        /// </summary>
        public CTileMapLayer(string layerName, int xTiles, int yTiles, Vector2 inGameTileSize, ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.layerNameProperty.Value = layerName;
            this.xTilesProperty.Value = xTiles;
            this.yTilesProperty.Value = yTiles;
            this.inGameTileSizeProperty.Value = inGameTileSize;
        }

        /// <summary>
        /// Registers each property with its default and caches the returned Property objects in the
        /// fields the accessors below read. TileMap is registered with a null default and then
        /// given an empty dictionary on the last line, so lookups and CalculateBounds have
        /// something to enumerate; both bounds start at Vector2.Zero.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            this.layerNameProperty = this.GetProperty(this.CreateProperty("LayerName", "TileMapLayer", "", true, string.Empty, string.Empty));
            this.xTilesProperty = this.GetProperty(this.CreateProperty("XTiles", "TileMapLayer", "", true, string.Empty, 0));
            this.yTilesProperty = this.GetProperty(this.CreateProperty("YTiles", "TileMapLayer", "", true, string.Empty, 0));
            this.inGameTileSizeProperty = this.GetProperty(this.CreateProperty("InGameTileSize", "TileMapLayer", "", true, string.Empty, Vector2.Zero));

            TileMapMetadata = this.CreateProperty(PropertyNameTileMap, "category", "description", true, string.Empty, (Dictionary<Point, ObjectHandle<CTileMapTile>>)null);
            TileMapProperty = this.GetProperty(TileMapMetadata);

            BoundsTopLeftMetadata = this.CreateProperty(PropertyNameBoundsTopLeft, "category", "description", true, string.Empty, Vector2.Zero);
            BoundsTopLeftProperty = this.GetProperty(BoundsTopLeftMetadata);

            BoundsBottomRightMetadata = this.CreateProperty(PropertyNameBoundsBottomRight, "category", "description", true, string.Empty, Vector2.Zero);
            BoundsBottomRightProperty = this.GetProperty(BoundsBottomRightMetadata);
            TileMap = new Dictionary<Point, ObjectHandle<CTileMapTile>>();
        }

        #region Tile
        /// <summary>
        /// Raised after the dictionary and bounds are updated; the args carry the tile and its cell
        /// index.
        /// </summary>
        public event EventHandler<TileAddedEventArgs> OnTileAdded;
        /// <summary>
        /// Shares the args type with OnTileAdded; here TileAdded holds the tile just removed.
        /// </summary>
        public event EventHandler<TileAddedEventArgs> OnTileRemoved;

        public class TileAddedEventArgs : EventArgs
        {
            public CTileMapTile TileAdded { get; set; }
            public Point TilePosition { get; set; }

            public TileAddedEventArgs(CTileMapTile tileAdded, Point tilePosition)
            {
                this.TileAdded = tileAdded;
                this.TilePosition = tilePosition;
            }
        }

        /// <summary>
        /// Does nothing if no tile is at (x, y). Otherwise the entry is removed first so
        /// CalculateBounds no longer counts it, then the transform link and the entity are removed
        /// before the event fires.
        /// </summary>
        public void RemoveTile(int x, int y)
        {
            ObjectHandle<CTileMapTile> handle;
            Point key = new Point(x, y);

            if (TileMap.TryGetValue(key, out handle))
            {
                TileMap.Remove(key);

                // Drops from the parent transform's child list every handle whose reference id
                // matches this tile transform's asset id.
                handle.Ref.EntityHandle.Ref.Transform.Ref.Parent.Ref.Children.RemoveAll((transformHandle) => { return transformHandle.SerializedReferenceId == handle.Ref.EntityHandle.Ref.Transform.Ref.SerializedAssetId; });
                handle.Ref.EntityHandle.Ref.Engine.RemoveEntity(handle.Ref.EntityHandle);

                CalculateBounds();

                if (OnTileRemoved != null)
                    OnTileRemoved.Invoke(this, new TileAddedEventArgs(handle.Ref, key));
            }
        }

        /// <summary>
        /// The cell comes from TileX and TileY, read once here; an existing entry at that cell is
        /// replaced in the dictionary.
        /// </summary>
        public void SetTile(CTileMapTile tile)
        {
            ObjectHandle<CTileMapTile> tileHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(tile);
            Point key = new Point(tileHandle.Ref.TileX, tileHandle.Ref.TileY);

            TileMap[key] = tileHandle;

            //Link new tile entity as a transform child
            tile.EntityHandle.Ref.Transform.Ref.SetParent(this.EntityHandle.Ref.Transform);

            //Set tile's local transform to a tilemap space 
            Vector2 tileCenter = GetWorldPositionForTileIndex(key);
            // LocalPosition is relative to the layer after SetParent. The X and Y come from the
            // cell, while Z is zero so the tile shares the layer's world Z.
            tile.EntityHandle.Ref.Transform.Ref.LocalPosition = new Vector3(tileCenter.X, tileCenter.Y, 0f);

            // Gives the tile a handle to this layer from the same asset cache that produced its
            // own handle.
            tile.ParentLayer = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(this);

            CalculateBounds();

            if (OnTileAdded != null)
                OnTileAdded.Invoke(this, new TileAddedEventArgs(tile, key));
        }

        public ObjectHandle<CTileMapTile> GetTile(int x, int y)
        {
            Point key = new Point(x, y);
            ObjectHandle<CTileMapTile> value;

            if (TileMap.TryGetValue(key, out value))
                return value;

            return null;
        }

        /// <summary>
        /// Only the layer's world X and Y are subtracted before the lookup. Example with size 32
        /// and the layer at (100, 50): click (140, 60) becomes (40, 10), which maps to cell (1, 0);
        /// null if that cell is empty.
        /// </summary>
        public ObjectHandle<CTileMapTile> GetClickedTile(Vector2 clickPosition)
        {
            Vector2 entityOrigin = new Vector2(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y);
            Vector2 adjustedClick = clickPosition - entityOrigin;

            Point tileIndex = GetTileIndexForWorldPosition(adjustedClick);

            ObjectHandle<CTileMapTile> value;
            if (TileMap.TryGetValue(tileIndex, out value))
                return value;

            return null;
        }

        /// <summary>
        /// Gives a cell's centre in layer-local space; with size (32, 16), index (3, -2) gives (96,
        /// -32).
        /// </summary>
        public Vector2 GetWorldPositionForTileIndex(Point index)
        {
            return new Vector2(index.X * InGameTileSize.X, index.Y * InGameTileSize.Y);
        }

        #endregion

        #region Properties

        public const string PropertyNameTileMap = "TileLayerTileMap";

        private Property<int> xTilesProperty;
        private Property<int> yTilesProperty;
        private Property<string> layerNameProperty;
        private Property<Vector2> inGameTileSizeProperty;

        public int XTiles
        {
            get { return this.xTilesProperty.Value; }
        }

        public int YTiles
        {
            get { return this.yTilesProperty.Value; }
        }

        public string LayerName
        {
            get { return this.layerNameProperty.Value; }
        }

        public Vector2 InGameTileSize
        {
            get { return this.inGameTileSizeProperty.Value; }
        }

        private PropertyMetadata<Dictionary<Point, ObjectHandle<CTileMapTile>>> TileMapMetadata;
        private Property<Dictionary<Point, ObjectHandle<CTileMapTile>>> TileMapProperty;
        /// <summary>
        /// Assigning a new dictionary does not reparent tiles or recompute the bounds;
        /// CalculateBounds runs from SetTile and RemoveTile.
        /// </summary>
        public Dictionary<Point, ObjectHandle<CTileMapTile>> TileMap
        {
            get { return TileMapProperty.Value; }
            set { TileMapProperty.Value = value; }
        }

        public const string PropertyNameBoundsTopLeft = "TileLayerBoundsTopLeft";
        private PropertyMetadata<Vector2> BoundsTopLeftMetadata;
        private Property<Vector2> BoundsTopLeftProperty;
        public Vector2 BoundsTopLeft
        {
            get { return BoundsTopLeftProperty.Value; }
            set { BoundsTopLeftProperty.Value = value; }
        }

        public const string PropertyNameBoundsBottomRight = "TileLayerBoundsBottomRight";
        private PropertyMetadata<Vector2> BoundsBottomRightMetadata;
        private Property<Vector2> BoundsBottomRightProperty;
        public Vector2 BoundsBottomRight
        {
            get { return BoundsBottomRightProperty.Value; }
            set { BoundsBottomRightProperty.Value = value; }
        }
        #endregion

        /// <summary>
        /// Rounds each axis to the nearest cell centre. The int cast truncates toward zero, so half
        /// a tile is added for positive values and subtracted for negative ones. With size 32: 20
        /// gives 36 / 32, cell 1; -20 gives cell -1; 10 and -10 both give cell 0; exactly 16 goes
        /// to cell 1, away from zero.
        /// </summary>
        public Point GetTileIndexForWorldPosition(Vector2 position)
        {
            Vector2 tileSize = (InGameTileSize / 2);

            float x = position.X + tileSize.X;

            if (position.X < 0)
                x = position.X - tileSize.X;

            int left = (int)(x / InGameTileSize.X);

            float y = position.Y + tileSize.Y;

            if (position.Y < 0)
                y = position.Y - tileSize.Y;

            int bottom = (int)(y / InGameTileSize.Y);

            return new Point(left, bottom);
        }

        /// <summary>
        /// Finds the extreme tile centres and widens them by half a tile to cover whole cells;
        /// top-left takes the largest Y, bottom-right the smallest. With size 32 and tiles (0, 0)
        /// and (2, 1): top-left (-16, 48), bottom-right (80, -16). With no tiles the minimums stay
        /// near int.MaxValue and the maximums near int.MinValue.
        /// </summary>
        private void CalculateBounds()
        {
            float minX = int.MaxValue;
            float minY = int.MaxValue;
            float maxX = int.MinValue;
            float maxY = int.MinValue;

            foreach (KeyValuePair<Point, ObjectHandle<CTileMapTile>> pair in this.TileMap)
            {
                Vector2 tileCenter = GetWorldPositionForTileIndex(pair.Key);
                minX = Math.Min(minX, tileCenter.X);
                maxX = Math.Max(maxX, tileCenter.X);
                minY = Math.Min(minY, tileCenter.Y);
                maxY = Math.Max(maxY, tileCenter.Y);
            }

            minX -= InGameTileSize.X / 2;
            minY -= InGameTileSize.Y / 2;
            maxX += InGameTileSize.X / 2;
            maxY += InGameTileSize.Y / 2;

            BoundsTopLeft = new Vector2(minX, maxY);
            BoundsBottomRight = new Vector2(maxX, minY);
        }

        /// <summary>
        /// Grid size prints as "XTiles,YTiles".
        /// </summary>
        public override string ToString()
        {
            return string.Format("CTileMapLayer Name: {0} Size: {1} InWorld: {2}", this.LayerName, this.XTiles.ToString() + "," + this.YTiles.ToString(), this.InGameTileSize);
        }
    }
}

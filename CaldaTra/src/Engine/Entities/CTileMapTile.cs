/*
 * Holds one map cell as a component: its grid index, sprite frame and sprite atlas handle, an
 * empty flag, a copy of the string properties it was built with, a set of collision layer names
 * and a handle to its owning layer. CTileMapLayer.SetTile reads TileX and TileY to key the tile
 * and fills ParentLayer. CreateEmptyTile builds a placeholder cell marked empty both by the flag
 * and by an IsEmpty entry in its string properties.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Engine.Entities
{
    public class CTileMapTile : ComponentBase
    {
        /// <summary>
        /// Used both as the registered name of the empty flag and as the key CreateEmptyTile puts
        /// into the tile's string properties.
        /// </summary>
        public const string EmptyProperty = "IsEmpty";

        private Property<int> tileXProperty;
        private Property<int> tileYProperty;
        private Property<int> spriteFrameProperty;
        private Property<ObjectHandle<SpriteAtlas>> tileSpriteProperty;
        private Property<bool> isEmptyProperty;

        /// <summary>
        /// CTileMapLayer reads TileX and TileY when SetTile keys the tile; setting them afterwards
        /// does not change the tile's key in the layer's map.
        /// </summary>
        public int TileX
        {
            get { return this.tileXProperty.Value; }
            set { this.tileXProperty.Value = value; }
        }

        public int TileY
        {
            get { return this.tileYProperty.Value; }
            set { this.tileYProperty.Value = value; }
        }

        public int SpriteFrame
        {
            get { return this.spriteFrameProperty.Value; }
        }

        public ObjectHandle<SpriteAtlas> TileSprite
        {
            get { return this.tileSpriteProperty.Value; }
        }

        public bool IsEmpty
        {
            get { return this.isEmptyProperty.Value; }
        }

        public const string PropertyNameCollisionLayers = "CTileMapTile_CollisionLayers";
        private PropertyMetadata<HashSet<string>> CollisionLayersMetadata;
        private Property<HashSet<string>> CollisionLayersProperty;
        public HashSet<string> CollisionLayers
        {
            get { return CollisionLayersProperty.Value; }
            set { CollisionLayersProperty.Value = value; }
        }

        public const string PropertyNameParentLayer = "CTileMapTile_ParentLayer";
        private PropertyMetadata<ObjectHandle<CTileMapLayer>> ParentLayerMetadata;
        private Property<ObjectHandle<CTileMapLayer>> ParentLayerProperty;
        public ObjectHandle<CTileMapLayer> ParentLayer
        {
            get { return ParentLayerProperty.Value; }
            set { ParentLayerProperty.Value = value; }
        }

        public CTileMapTile(ISystemProvider systemProvider)
        : base(systemProvider) { }

        /// <summary>
        /// The properties dictionary is copied, so later changes to the caller's dictionary do not
        /// reach the tile, and null gives an empty one. The empty flag is set false here;
        /// CreateEmptyTile turns it on afterwards.
        /// </summary>
        public CTileMapTile(int tileX, int tileY, int spriteFrame, ObjectHandle<SpriteAtlas> tileSprite, Dictionary<string, string> properties, ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.tileXProperty.Value = tileX;
            this.tileYProperty.Value = tileY;
            this.spriteFrameProperty.Value = spriteFrame;
            this.tileSpriteProperty.Value = tileSprite;
            this.isEmptyProperty.Value = false;

            if (properties == null)
                this.tileProperties.Value = new Dictionary<string, string>();
            else
                this.tileProperties.Value = new Dictionary<string, string>(properties);
        }

        /// <summary>
        /// CollisionLayers starts as an empty set rather than its null default, while TileSprite
        /// and ParentLayer stay null until the full constructor or CTileMapLayer.SetTile fills
        /// them.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            this.tileXProperty = this.GetProperty(this.CreateProperty("TileX", "TileMapTile", "", true, "Template", 0));
            this.tileYProperty = this.GetProperty(this.CreateProperty("TileY", "TileMapTile", "", true, "Template", 0));
            this.spriteFrameProperty = this.GetProperty(this.CreateProperty("SpriteFrame", "TileMapTile", "", true, "Template", 0));
            this.tileSpriteProperty = this.GetProperty(this.CreateProperty("TileSprite", "TileMapTile", "", true, "Template", (ObjectHandle<SpriteAtlas>)null));
            this.isEmptyProperty = this.GetProperty(this.CreateProperty(CTileMapTile.EmptyProperty, "TileMapTile", "", true, "Template", false));
            // Registered with a null default, then given an empty dictionary below, so a tile built
            // with the single-argument constructor reports no properties. TryGetProperty and
            // PropertyNames read it directly.
            this.tileProperties = this.GetProperty(this.CreateProperty("TileProperties", "TileMapTile", "", true, "Template", (Dictionary<string, string>)null));

            CollisionLayersMetadata = this.CreateProperty(PropertyNameCollisionLayers, "category", "description", true, string.Empty, (HashSet<string>)null);
            CollisionLayersProperty = this.GetProperty(CollisionLayersMetadata);

            ParentLayerMetadata = this.CreateProperty(PropertyNameParentLayer, "category", "description", true, string.Empty, (ObjectHandle<CTileMapLayer>)null);
            ParentLayerProperty = this.GetProperty(ParentLayerMetadata);
            CollisionLayers = new HashSet<string>();
            this.tileProperties.Value = new Dictionary<string, string>();
        }

        #region Map Properties
        private Property<Dictionary<string, string>> tileProperties;

        /// <summary>
        /// Returns false and a null value when the key is absent.
        /// </summary>
        public bool TryGetProperty(string propertyName, out string value)
        {
            return this.tileProperties.Value.TryGetValue(propertyName, out value);
        }

        /// <summary>
        /// Returns a new list of the keys, so changing it leaves the tile's dictionary untouched.
        /// </summary>
        public List<string> PropertyNames()
        {
            return this.tileProperties.Value.Keys.ToList();
        }
        #endregion

        /// <summary>
        /// Uses sprite frame -1 and no sprite atlas. The constructor clears the empty flag, so it
        /// is set true after construction; the IsEmpty entry with value "true" lets TryGetProperty
        /// report emptiness as well.
        /// </summary>
        public static CTileMapTile CreateEmptyTile(int tileX, int tileY, ISystemProvider systemProvider)
        {
            CTileMapTile tile = new CTileMapTile(tileX, tileY, -1, null, new Dictionary<string, string>() { { CTileMapTile.EmptyProperty, "true" } }, systemProvider);
            tile.isEmptyProperty.Value = true;
            return tile;
        }
    }
}

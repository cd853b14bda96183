/*
 * Keeps a map from integer layer index to handles of tile-map layers, stored in an engine
 * property. SetLayer gets a handle from the asset cache, stores it under the index, parents the
 * layer's transform to this entity and offsets it along Z by the index. GetClickedTile walks the
 * layers from the highest index down and returns the first hit tile on a layer whose name is not
 * ignored, optionally passing over tiles marked empty, and reports the layer through its out
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Entities
{
    public class CTileMap : ComponentBase
    {
        public const string PropertyNameLayerMap = "TileLayerMap";

        private PropertyMetadata<Dictionary<int, ObjectHandle<CTileMapLayer>>> LayerMapMetadata;
        private Property<Dictionary<int, ObjectHandle<CTileMapLayer>>> LayerMapProperty;
        public Dictionary<int, ObjectHandle<CTileMapLayer>> LayerMap { get { return LayerMapProperty.Value; } set { LayerMapProperty.Value = value; } }

        public CTileMap(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            LayerMapMetadata = CreateProperty(CTileMap.PropertyNameLayerMap, "category", "description", true, string.Empty, (Dictionary<int, ObjectHandle<CTileMapLayer>>)null);
            LayerMapProperty = GetProperty(LayerMapMetadata);

            // The property is created with a null default, so it is replaced with an empty
            // dictionary here to make the other methods work before any layer is set.
            LayerMap = new Dictionary<int, ObjectHandle<CTileMapLayer>>();
        }

        public void SetLayer(int layerIndex, CTileMapLayer layer)
        {
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            var handle = assetCache.RequestHandleForAsset(layer);

            // Assigning through the indexer replaces any layer already at this index instead of
            // throwing.
            LayerMap[layerIndex] = handle;

            layer.EntityHandle.Ref.Transform.Ref.SetParent(EntityHandle.Ref.Transform);
            // Z is -0.1 times the index, e.g. index 0 sits at 0 and index 3 at -0.3.
            layer.EntityHandle.Ref.Transform.Ref.LocalPosition = new Vector3(0, 0, -0.1f * layerIndex);
        }

        public ObjectHandle<CTileMapLayer> GetLayer(int layerIndex)
        {
            ObjectHandle<CTileMapLayer> toReturn;
        
            if(LayerMap.TryGetValue(layerIndex, out toReturn))
            {
                return toReturn;
            }

            return null;
        }

        public CTileMapTile GetClickedTile(Vector2 clickPosition, out ObjectHandle<CTileMapLayer> tileLayer)
        {
            // Uses no ignored layers and skips tiles marked empty.
            var ignores = new List<string>();

            return GetClickedTile(clickPosition, true, ignores, out tileLayer);
        }

        public CTileMapTile GetClickedTile(Vector2 clickPosition, bool ignoreEmpty, List<string> ignoreLayers, out ObjectHandle<CTileMapLayer> tileLayer)
        {
            // Keys are sorted ascending and walked backwards, e.g. keys {2, 0, 5} are checked in
            // the order 5, 2, 0.
            var layers = LayerMap.Keys.ToList();

            layers.Sort();

            tileLayer = null;

            for (int i = layers.Count - 1; i >= 0; i--)
            {
                var curLayer = LayerMap[layers[i]];

                if (!ignoreLayers.Contains(curLayer.Ref.LayerName))
                {
                    var tileFound = curLayer.Ref.GetClickedTile(clickPosition);
                    if (tileFound != null && tileFound.ReferenceIsValid)
                    {
                        var isEmpty = string.Empty;
                        bool foundProperty = tileFound.Ref.TryGetProperty("IsEmpty", out isEmpty);

                        // A tile is accepted if it has no IsEmpty property, or if not both its
                        // value is exactly "true" and empties are ignored; the comparison is
                        // case-sensitive, so "True" counts as not empty.
                        if (!foundProperty || !(isEmpty.Equals("true") && ignoreEmpty))
                        {
                            tileLayer = curLayer;
                            return tileFound.Ref;
                        }
                    }
                }
            }

            // Reached when no layer yields an accepted tile; tileLayer stays null as well.
            return null;

        }
    }
}

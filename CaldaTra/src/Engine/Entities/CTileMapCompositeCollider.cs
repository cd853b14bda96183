/*
 * Builds edge-line colliders from the tiles of one tile map layer. It listens to that layer's tile
 * added and removed events and keeps a dictionary from tile grid position to a handle for each
 * tile with a collision layer listed in CollidableLayers. After each change to that dictionary it
 * regenerates all edges with TilemapCompositeColliderGenerator, scales them by the layer's in-game
 * tile size, and stores them in CompositeColliderData before raising OnColliderModified. Static,
 * trigger, restitution and friction settings are read and written through that same data object. A
 * static converter copies values from older deprecated properties into the data object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using ProtoBuf;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CaldaTra.Structures;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Entities
{
    public class CTileMapCompositeCollider : ComponentBase, IComponentCollider
    {
        // Deprecated properties
        public const string Deprecated_PropertyNameIsStatic = "CTileMapCompositeCollider_IsStatic";
        public const string Deprecated_PropertyNameIsTrigger = "CTileMapCompositeCollider_IsTrigger";
        public const string Deprecated_PropertyNameCompositeColliderEdges = "CTileMapCompositeCollider_CompositeColliderEdges";

        //Local Data
        bool parentLayerInitialized = false;
        /// <summary>
        /// Remembers which layer instance currently has our handlers attached, so updateLayer can
        /// detach from it even after the LayerForColliders handle points elsewhere.
        /// </summary>
        CTileMapLayer subscribedLayer;
        /// <summary>
        /// Turns the registered tile positions into edge line segments in grid units.
        /// </summary>
        TilemapCompositeColliderGenerator compositeColliderGenerator;

        // Properties
        public const string PropertyNameRegisteredCollidingTiles = "CTileMapCompositeCollider_RegisteredCollidingTiles";
        private PropertyMetadata<Dictionary<Point, ObjectHandle<CTileMapTile>>> RegisteredCollidingTilesMetadata;
        private Property<Dictionary<Point, ObjectHandle<CTileMapTile>>> RegisteredCollidingTilesProperty;
        /// <summary>
        /// Holds at most one tile handle per grid position. Handles are disposed when their tile is
        /// replaced or removed.
        /// </summary>
        public Dictionary<Point, ObjectHandle<CTileMapTile>> RegisteredCollidingTiles { get => RegisteredCollidingTilesProperty.Value; set => this.RegisteredCollidingTilesProperty.Value = value; }

        public const string PropertyNameCollidableLayers = "CTileMapCompositeCollider_CollidableLayers";
        private PropertyMetadata<HashSet<string>> CollidableLayersMetadata;
        private Property<HashSet<string>> CollidableLayersProperty;
        /// <summary>
        /// Collision layer names that make a tile solid. The set starts empty in
        /// InitializeProperties, so no tile registers until names are added.
        /// </summary>
        public HashSet<string> CollidableLayers { get => CollidableLayersProperty.Value; set => this.CollidableLayersProperty.Value = value; }

        public const string PropertyNameLayerForColliders = "CTileMapCompositeCollider_LayerForColliders";
        private PropertyMetadata<ObjectHandle<CTileMapLayer>> LayerForCollidersMetadata;
        private Property<ObjectHandle<CTileMapLayer>> LayerForCollidersProperty;
        /// <summary>
        /// The layer whose tile events are followed and whose InGameTileSize scales the generated
        /// edges.
        /// </summary>
        public ObjectHandle<CTileMapLayer> LayerForColliders { get => LayerForCollidersProperty.Value; set => this.LayerForCollidersProperty.Value = value; }

        public const string PropertyNameCompositeColliderData = "CTileMapCompositeCollider_CompositeColliderData";
        private PropertyMetadata<ColliderDataTileMapComposite> CompositeColliderDataMetadata;
        private Property<ColliderDataTileMapComposite> CompositeColliderDataProperty;
        /// <summary>
        /// The wrapper properties below dereference this object, so it must exist first.
        /// InitializeProperties creates it with no edges, not static, not trigger, and zero
        /// restitution and friction.
        /// </summary>
        public ColliderDataTileMapComposite CompositeColliderData { get => CompositeColliderDataProperty.Value; set => this.CompositeColliderDataProperty.Value = value; }

        /// <summary>
        /// Wrapper function into the composite collider
        /// </summary>
        public bool IsStatic { get => CompositeColliderData.IsStatic; set => CompositeColliderData.IsStatic = value; }
        /// <summary>
        /// Wrapper function into the composite collider
        /// </summary>
        public bool IsTrigger { get => CompositeColliderData.IsTrigger; set => CompositeColliderData.IsTrigger = value; }
        /// <summary>
        /// Wrapper function into the composite collider
        /// </summary>
        public IColliderData ColliderData { get => this.CompositeColliderData; }
        public EntityBase ParentEntity { get => this.EntityHandle.Ref; }
        /// <summary>
        /// Wrapper function into the composite collider
        /// </summary>
        public float Restitution { get => this.CompositeColliderData.Restitution; set => this.CompositeColliderData.Restitution = value; }
        /// <summary>
        /// Wrapper function into the composite collider
        /// </summary>
        public float Friction { get => this.CompositeColliderData.Friction; set => this.CompositeColliderData.Friction = value; }

        #region Events
        public event EventHandler<EntityCollisionEventArgs> EntityCollisionEvent;
        #endregion

        #region IComponentCollider Events
        /// <summary>
        /// Raised with null event arguments after the edges have been rebuilt.
        /// </summary>
        public event EventHandler OnColliderModified;
        #endregion

        public CTileMapCompositeCollider(ISystemProvider systemProvider) : base(systemProvider)
        {
            compositeColliderGenerator = new TilemapCompositeColliderGenerator();

            // Pairs LayerForCollidersProperty with updateLayer, so the tile event subscription is
            // tied to that handle.
            DependentPropertyHandleMethodDefinition parentLayerInitialization =
                new DependentPropertyHandleMethodDefinition(new List<Property>() { LayerForCollidersProperty },
                    updateLayer, true, true, systemProvider);
        }

        public CTileMapCompositeCollider(CTileMapLayer layerForColliders, ISystemProvider systemProvider) : base(systemProvider)
        {
            compositeColliderGenerator = new TilemapCompositeColliderGenerator();
            // Stores a handle requested from the asset cache rather than the layer object itself.
            this.LayerForColliders = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(layerForColliders);

            DependentPropertyHandleMethodDefinition parentLayerInitialization =
                new DependentPropertyHandleMethodDefinition(new List<Property>() { LayerForCollidersProperty },
                    updateLayer, true, true, systemProvider);
        }
        
        /// <summary>
        /// Walks the tile's collision layers until the first one found in CollidableLayers, then
        /// breaks, so a tile with several matching layers is handled once. A tile with no matching
        /// layer is ignored. If the same tile is already registered at its position, nothing
        /// changes. A different tile there is swapped in and the colliders rebuilt. An empty
        /// position gets a new entry and a rebuild.
        /// </summary>
        public void CTileMapTileAddedToLayer(CTileMapTile tile)
        {
            List<string> tileLayers = tile.CollisionLayers.ToList();
            Point tileIndex = new Point(tile.TileX, tile.TileY);

            for (int x = 0; x < tileLayers.Count; x++)
            {
                string layer = tileLayers[x];

                if (this.CollidableLayers.Contains(layer))
                {
                    ObjectHandle<CTileMapTile> existingTile;
                    if (this.RegisteredCollidingTiles.TryGetValue(tileIndex, out existingTile))
                    {
                        // Tile identity is decided by comparing the stored handle's serialized
                        // reference id with the tile's serialized asset id.
                        if (existingTile.SerializedReferenceId == tile.SerializedAssetId)
                        {
                            break; //Tile already added to colliders.
                        }
                        else
                        {
                            // The old handle is disposed before it is dropped from the dictionary.
                            existingTile.DisposeHandle();
                            this.RegisteredCollidingTiles.Remove(tileIndex);
                            // Remove comes before Add because Dictionary.Add throws
                            // ArgumentException when the key already exists.
                            this.RegisteredCollidingTiles.Add(tileIndex, this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(tile));
                            this.UpdateColliders();
                            break;
                        }
                    }
                    else
                    {
                        this.RegisteredCollidingTiles.Add(tileIndex, this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(tile));
                        UpdateColliders();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry only when the handle registered at the tile's position refers to this
        /// same tile. A removal for an unregistered position, or for a different tile at that
        /// position, leaves everything unchanged and triggers no rebuild.
        /// </summary>
        public void CTileMapTileRemovedFromLayer(CTileMapTile removed)
        {
            Point tileIndex = new Point(removed.TileX, removed.TileY);
            ObjectHandle<CTileMapTile> existingTile;
            if (this.RegisteredCollidingTiles.TryGetValue(tileIndex, out existingTile))
            {
                if (removed.SerializedAssetId == existingTile.SerializedReferenceId)
                {
                    existingTile.DisposeHandle();
                    this.RegisteredCollidingTiles.Remove(tileIndex);
                    UpdateColliders();
                }
            }
        }

        /// <summary>
        /// Regenerates the full edge list from the whole dictionary each time rather than patching
        /// it. This needs LayerForColliders.Ref to be valid, since the tile size is read for every
        /// edge.
        /// </summary>
        private void UpdateColliders()
        {
            List<Tuple<Vector2, Vector2>> edgeLines = this.compositeColliderGenerator.GetEdgeColliderLines(this.RegisteredCollidingTiles);
            List<Line3D> lines = new List<Line3D>(edgeLines.Count);
            for(int x = 0; x < edgeLines.Count; x++)
            {
                Tuple<Vector2, Vector2> pointPair = edgeLines[x];
                // Lifts each 2D edge into 3D with Z set to 0.
                Line3D projectedLine = new Line3D(new Vector3(pointPair.Item1.X, pointPair.Item1.Y, 0), new Vector3(pointPair.Item2.X, pointPair.Item2.Y, 0));

                // Offset for layer tile size
                Vector3 offset = new Vector3(LayerForColliders.Ref.InGameTileSize.X, LayerForColliders.Ref.InGameTileSize.Y, 0);
                // The Vector3 product is component-wise. With tile size (16,16), the grid edge
                // (1,2)-(3,2) becomes (16,32,0)-(48,32,0), and Z stays 0.
                projectedLine.Start = projectedLine.Start * offset;
                projectedLine.End = projectedLine.End * offset;
                lines.Add(projectedLine);
            }
            
            // The new list replaces the edges on the existing data object. Listeners are notified
            // only after the assignment.
            this.CompositeColliderData.CompositeColliderEdges = lines;
            // Checking for null skips the call when there are no subscribers.
            if(this.OnColliderModified != null)
                this.OnColliderModified.Invoke(this, null);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            //Setup Properties
            this.RegisteredCollidingTilesMetadata = this.CreateProperty<Dictionary<Point, ObjectHandle<CTileMapTile>>>(PropertyNameRegisteredCollidingTiles, "category", "description", true, string.Empty);
            this.RegisteredCollidingTilesProperty = this.GetProperty<Dictionary<Point, ObjectHandle<CTileMapTile>>>(RegisteredCollidingTilesMetadata);

            this.CollidableLayersMetadata = this.CreateProperty<HashSet<string>>(PropertyNameCollidableLayers, "category", "description", true, string.Empty);
            this.CollidableLayersProperty = this.GetProperty<HashSet<string>>(CollidableLayersMetadata);

            // Unlike the other properties, no initial handle is assigned below, so updateLayer
            // checks it for null before subscribing.
            this.LayerForCollidersMetadata = this.CreateProperty<ObjectHandle<CTileMapLayer>>(PropertyNameLayerForColliders, "category", "description", true, string.Empty);
            this.LayerForCollidersProperty = this.GetProperty<ObjectHandle<CTileMapLayer>>(LayerForCollidersMetadata);

            this.CompositeColliderDataMetadata = this.CreateProperty<ColliderDataTileMapComposite>(PropertyNameCompositeColliderData, "category", "description", true, string.Empty);
            this.CompositeColliderDataProperty = this.GetProperty<ColliderDataTileMapComposite>(CompositeColliderDataMetadata);

            // Assigning through the properties gives each component its own empty collections.
            this.RegisteredCollidingTiles = new Dictionary<Point, ObjectHandle<CTileMapTile>>();
            this.CollidableLayers = new HashSet<string>();
            this.CompositeColliderData = new ColliderDataTileMapComposite(new List<Line3D>(), false, false, 0f, 0f);
        }

        /// <summary>
        /// Subscribes to the layer's tile events once its handle is valid. Handlers on the
        /// previously subscribed layer are removed first, so only one pair is ever attached.
        /// </summary>
        private void updateLayer(ISystemProvider systemProvider)
        {
            // Detaching before attaching keeps repeated calls, including ones for the same layer,
            // from adding duplicate handlers.
            if (subscribedLayer != null)
            {
                subscribedLayer.OnTileAdded -= Ref_OnTileAdded;
                subscribedLayer.OnTileRemoved -= Ref_OnTileRemoved;
                subscribedLayer = null;
            }
            // If the handle is null or invalid, the component stays unsubscribed until the next
            // call.
            if (this.LayerForColliders != null && this.LayerForColliders.ReferenceIsValid)
            {
                subscribedLayer = this.LayerForColliders.Ref;
                this.LayerForColliders.Ref.OnTileAdded += Ref_OnTileAdded;
                this.LayerForColliders.Ref.OnTileRemoved += Ref_OnTileRemoved;
            }
        }

        /// <summary>
        /// The removal event reuses TileAddedEventArgs, and its TileAdded member carries the
        /// removed tile.
        /// </summary>
        private void Ref_OnTileRemoved(object sender, CTileMapLayer.TileAddedEventArgs e)
        {
            CTileMapTileRemovedFromLayer(e.TileAdded);
        }

        private void Ref_OnTileAdded(object sender, CTileMapLayer.TileAddedEventArgs e)
        {
            this.CTileMapTileAddedToLayer(e.TileAdded);
        }

        #region Event Methods
        /// <summary>
        /// Raises EntityCollisionEvent with this component as sender. Nothing happens when there
        /// are no subscribers.
        /// </summary>
        public void FireEntityCollisionEvent(EntityCollisionEventArgs args)
        {
            if (this.EntityCollisionEvent != null)
                this.EntityCollisionEvent(this, args);
        }

        #endregion

        /// <summary>
        /// Update callback that moves the old CompositeColliderEdges stored in properties into new Data
        /// </summary>
        public static object CTileMapCompositeColliderConvert_V0_V1(object v0Object, StraySerializationContext serializationContext)
        {
            // The object passed in is cast with as, so it is expected to already be a
            // CTileMapCompositeCollider that still carries the deprecated property values.
            CTileMapCompositeCollider newComponet = v0Object as CTileMapCompositeCollider;

            List<Line3D> edges = newComponet.GetProperty<List<Line3D>>(Deprecated_PropertyNameCompositeColliderEdges).Value;
            bool isStatic = newComponet.GetProperty<bool>(Deprecated_PropertyNameIsStatic).Value;
            bool isTrigger = newComponet.GetProperty<bool>(Deprecated_PropertyNameIsTrigger).Value;


            // Restitution and friction start at zero because the deprecated properties had no
            // values for them.
            newComponet.CompositeColliderData = new ColliderDataTileMapComposite(edges, isStatic, isTrigger, 0, 0);

            // Once copied, the deprecated values are reset to null and false so the old properties
            // no longer hold the data.
            newComponet.SetValue(Deprecated_PropertyNameCompositeColliderEdges, (List<Line3D>)null);
            newComponet.SetValue(Deprecated_PropertyNameIsStatic, false);
            newComponet.SetValue(Deprecated_PropertyNameIsTrigger, false);


            return newComponet;
        }
    }
}

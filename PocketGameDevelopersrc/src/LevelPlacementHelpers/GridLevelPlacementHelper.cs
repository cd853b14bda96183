/*
 * Places, finds and erases tile entities on one layer of a tile map at a time, snapping screen
 * positions to tile cells. The constructor selects layer 0. Later layer moves wrap around the
 * layer count and refresh the cached layer handle and its name, which every placement query then
 * uses. CalculatePlacement and EntityAt check the current layer for an occupied tile, while
 * PlaceEntity writes to or clears the cell under the position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.LevelPlacementHelpers
{
	public class GridLevelPlacementHelper : ILevelPlacementHelper, ILevelLayerProvider
	{
		public string CurrentLayerName { get; private set; }

		ObjectHandle<CTileMap> map;
		ObjectHandle<CTileMapLayer> currentLayer;
		int currentLayerIndex;

		ISystemProvider systemProvider;
		ILogSystem Log;

		public GridLevelPlacementHelper(ObjectHandle<CTileMap> map, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			Log = systemProvider.GetSystem<ILogSystem>();

			this.map = map;
			SetLayerIndex(0);
		}

		public void CalculatePlacement(Vector2 screenPosition, ObjectHandle<EntityBase> attemptedObject, ISystemProvider loadedGameEngine, out Vector3 placementPosition, out bool canPlace)
		{
			ObjectHandle<CTileMapTile> tile = currentLayer.Ref.GetClickedTile(screenPosition);
			if (tile == null)
			{
				// For an empty cell, the position is turned into a tile index and back, which
				// gives the snapped world position of that cell, and placement is allowed there.
				Vector2 wp = currentLayer.Ref.GetWorldPositionForTileIndex(currentLayer.Ref.GetTileIndexForWorldPosition(screenPosition));
				placementPosition = new Vector3(wp.X, wp.Y, 0);
				canPlace = true;
			}
			else
			{
				// An occupied cell reports the existing tile entity's position and forbids
				// placement.
				placementPosition = tile.Ref.EntityHandle.Ref.Transform.Ref.Position;
				canPlace = false;
			}
		}

		public bool PlaceEntity(Vector2 screenPosition, ObjectHandle<EntityBase> entityToAdd, ISystemProvider loadedGameEngine)
		{
			// A null entity acts as an erase and removes whatever tile sits in the cell under the
			// position.
			if (entityToAdd == null)
			{
				Point oldTilePoint = currentLayer.Ref.GetTileIndexForWorldPosition(screenPosition);
				currentLayer.Ref.RemoveTile(oldTilePoint.X, oldTilePoint.Y);
				return true;
			}

			// Only entities that carry a CTileMapTile component can be placed, and any other
			// entity is logged and rejected.
			ObjectHandle<CTileMapTile> tileMapTile = entityToAdd.Ref.GetComponent<CTileMapTile>();
			if (tileMapTile == null)
			{
				Log.LogError("Can't add entity {0} since it doesn't have a CTileMapTile", entityToAdd);
				return false;
			}

			Point point = currentLayer.Ref.GetTileIndexForWorldPosition(screenPosition);
			// The tile's grid coordinates are set before SetTile so that the layer stores the tile
			// at the target cell.
			tileMapTile.Ref.TileX = point.X;
			tileMapTile.Ref.TileY = point.Y;
			currentLayer.Ref.SetTile(tileMapTile.Ref);
			return true;
		}

		public bool IsSameTile(CTileMapTile a, CTileMapTile b)
		{
			return a.TileSprite.Ref.Equals(b.TileSprite.Ref) && a.SpriteFrame.Equals(b.SpriteFrame);
		}

		public void SetLayerIndex(int index)
		{
			currentLayerIndex = index;
			SetLayerToIndex();
		}

		public void MoveNextLayer()
		{
			currentLayerIndex++;
			// Example: with 3 layers, index 2 advances to 3, which wraps back to 0.
			if(currentLayerIndex >= map.Ref.LayerMap.Keys.Count)
			{
				currentLayerIndex = 0;
				
			}
			SetLayerToIndex();
		}

		public void MovePreviousLayer()
		{
			currentLayerIndex--;
			if (currentLayerIndex < 0)
			{
				currentLayerIndex = map.Ref.LayerMap.Keys.Count - 1;

			}
			SetLayerToIndex();
		}

		void SetLayerToIndex()
		{
			// When the map handle is null or invalid, the index still changes but the cached layer
			// and its name keep their old values.
			if(map != null && map.ReferenceIsValid)
			{
				currentLayer = map.Ref.GetLayer(currentLayerIndex);
				CurrentLayerName = currentLayer.Ref.LayerName;
			}
		}

		public List<string> AllLayerNames()
		{
			List<string> list = new List<string>();
			{
				// The keys are sorted so that the names come out in ascending layer-key order.
				List<int> keys = new List<int>(map.Ref.LayerMap.Keys);
				keys.Sort();
				for (int i = 0; i < keys.Count; i++)
				{
					list.Add(map.Ref.LayerMap[keys[i]].Ref.LayerName);
				}
			}
			return list;
		}

		public ObjectHandle<EntityBase> EntityAt(Vector2 screenPosition, ISystemProvider loadedGameEngine)
		{
			ObjectHandle<CTileMapTile> tile = currentLayer.Ref.GetClickedTile(screenPosition);
			if(tile != null)
			{
				return tile.Ref.EntityHandle;
			}
			return null;
		}
	}
}

/*
 * Builds the view model for a small tile editor. The constructor loads nine grass sprites into a
 * tileset and adds one rule tile whose neighbour rules choose which sprite a placed tile shows. It
 * then creates an auto tile map with a single layer at index 0. addOrRemoveTile turns a click on a
 * UI control into a tile cell and toggles that cell on layer 0. It keeps TERRIBLEBINDINGLIST in
 * step by adding or removing one TEMP_TileVM, then tells every entry to refresh. The tileset, map
 * data and asset cache are shared with each TEMP_TileVM it creates, and the constructor must
 * finish before clicks arrive, since tileMap and rootRule come from it.
 */
namespace PocketGameDeveloper.src.UI.Screens;

using System;
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Graphics;
using CaldaTra.Engine.TilemapSystem.TileTypes;
using CaldaTra.Structures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CaldaTra.Engine.TilemapSystem;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;

/// <summary>
/// A game that I'm building as I test stuff in the engine ye
/// </summary>
public class TEMP_DebugVM : BasePropertyChangeNotifier
{
  /// <summary>
  /// Backing list of per-tile view models, one for each occupied cell on layer 0 as maintained by
  /// addOrRemoveTile.
  /// </summary>
  private NotifyingList<TEMP_TileVM> terribleBindingList;
  /// <summary>
  /// Setting replaces the whole list instance and raises a change notification so bound UI can
  /// react; the constructor assigns it once with an empty list.
  /// </summary>
  public NotifyingList<TEMP_TileVM> TERRIBLEBINDINGLIST
  {
    get => this.terribleBindingList;
    set
    {
      this.terribleBindingList = value;
      this.NotifyPropertyChange(nameof(this.terribleBindingList));
    }
  }

  /// <summary>
  /// Asset cache resolved from the system provider, used to load sprites by name here and passed on
  /// to each TEMP_TileVM.
  /// </summary>
  private IAssetCacheSystem assetCache;
  /// <summary>
  /// Maps a sprite image id to its loaded handle, so GetImageFromCache goes to the asset cache at
  /// most once per id.
  /// </summary>
  private Dictionary<ulong, ObjectHandle<SpriteImage>> imageHandleCache;
  private Dictionary<Vector2Int, DrawCommandIndexedPrimitives> drawCommandPerTileMainLayer;

  /// <summary>
  /// Holds the placed tiles; every lookup, placement and removal in this class targets layer index
  /// 0.
  /// </summary>
  private AutoTileMap tileMap;
  /// <summary>
  /// The layer registered at index 0 of tileMap.
  /// </summary>
  private AutoTileMapLayer mainLayer;

  /// <summary>
  /// Tileset holding the nine sprite tiles and the rule tile; the map is built from it and each
  /// TEMP_TileVM receives it.
  /// </summary>
  private TilesetDefinition tileset;
  /// <summary>
  /// The one tile type placed by clicks; its rule mapping picks one of the nine sprites for a
  /// placed tile from the state of its four neighbours.
  /// </summary>
  RuleTile rootRule;

  public TEMP_DebugVM(ISystemProvider systemProvider)
  {
    // Resolved once here and used right away to load every sprite for the tileset.
    this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
    this.imageHandleCache = new Dictionary<ulong, ObjectHandle<SpriteImage>>();
    this.drawCommandPerTileMainLayer = new Dictionary<Vector2Int, DrawCommandIndexedPrimitives>();

    {
      // The tileset is filled in full here, with sprites, rule tile and all rule pairs, before the
      // map is created from it further down.
      this.tileset = new TilesetDefinition();

      // Each call loads a sprite by name and registers a sprite tile for it; the returned tiles'
      // ids are the targets the neighbour rules below map to.
      var topLeftAir = this.AddSpriteTileToTileset(this.tileset, "topLeftGrass", this.assetCache);
      var topMiddleAir = this.AddSpriteTileToTileset(this.tileset, "topMiddleGrass", this.assetCache);
      var topRightAir = this.AddSpriteTileToTileset(this.tileset, "topRightGrass", this.assetCache);

      var middleLeftAir = this.AddSpriteTileToTileset(this.tileset, "middleLeftGrass", this.assetCache);
      var middleMiddleAir = this.AddSpriteTileToTileset(this.tileset, "middleMiddleGrass", this.assetCache);
      var middleRightAir = this.AddSpriteTileToTileset(this.tileset, "middleRightGrass", this.assetCache);

      var bottomLeftAir = this.AddSpriteTileToTileset(this.tileset, "bottomLeftGrass", this.assetCache);
      var bottomMiddleAir = this.AddSpriteTileToTileset(this.tileset, "bottomMiddleGrass", this.assetCache);
      var bottomRightAir = this.AddSpriteTileToTileset(this.tileset, "bottomRightGrass", this.assetCache);

      // The rule tile is added to the tileset first, and only then is its TileId read on the next
      // line and in every rule below.
      this.rootRule = new CaldaTra.Engine.TilemapSystem.TileTypes.RuleTile();
      this.tileset.AddTilePrototype(this.rootRule);
      // The rule tile lists its own id as a match, and every rule below tests neighbours against
      // that same id, so other placed rule tiles are what count as solid neighbours.
      this.rootRule.TileIdsToMatchWith.Add(this.rootRule.TileId);

      {
        // Each pair maps four neighbour requirements (left, right, up, down, each solid or air
        // relative to the rule tile's id) to one sprite tile. For example, a cell with rule tiles
        // to its right and below and nothing to its left or above fits this top-left case.
        RuleCollectionToPrototypeIdPair topLeftPair = new (topLeftAir.TileId);
        topLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        topLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair topRightPair = new (topRightAir.TileId);
        topRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));
        topRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair bottomLeftPair = new (bottomLeftAir.TileId);
        bottomLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        bottomLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair bottomRightPair = new RuleCollectionToPrototypeIdPair(bottomRightAir.TileId);
        bottomRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        bottomRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair topMiddlePair = new (topMiddleAir.TileId);
        topMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        topMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair bottomMiddlePair = new RuleCollectionToPrototypeIdPair(bottomMiddleAir.TileId);
        bottomMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        bottomMiddlePair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair middleLeftPair = new (middleLeftAir.TileId);
        middleLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        middleLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        middleLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        middleLeftPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair middleRightPair = new (middleRightAir.TileId);
        middleRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        middleRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        middleRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        middleRightPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));

        // The cases from here on cover thin shapes with no sprite of their own. An isolated tile,
        // a horizontal strip and both of its ends, and a vertical column's top end all reuse
        // topMiddle. A column's middle reuses middleRight, and its bottom end reuses bottomMiddle.
        RuleCollectionToPrototypeIdPair isolatedPair = new RuleCollectionToPrototypeIdPair(topMiddleAir.TileId);
        isolatedPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        isolatedPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        isolatedPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));
        isolatedPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair center = new RuleCollectionToPrototypeIdPair(middleMiddleAir.TileId);
        center.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        center.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        center.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        center.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair twoWallPair = new (topMiddleAir.TileId);
        twoWallPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        twoWallPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        twoWallPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));
        twoWallPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair twoAirPair = new RuleCollectionToPrototypeIdPair(middleRightAir.TileId);
        twoAirPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        twoAirPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        twoAirPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        twoAirPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair verticalBottomEndPair = new RuleCollectionToPrototypeIdPair(bottomMiddleAir.TileId);
        verticalBottomEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        verticalBottomEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        verticalBottomEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        verticalBottomEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair horizontalLeftEndPair = new RuleCollectionToPrototypeIdPair(topMiddleAir.TileId);
        horizontalLeftEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        horizontalLeftEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        horizontalLeftEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));
        horizontalLeftEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair horizontalRightEndPair = new RuleCollectionToPrototypeIdPair(topMiddleAir.TileId);
        horizontalRightEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeSolid, this.rootRule.TileId));
        horizontalRightEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        horizontalRightEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));
        horizontalRightEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeAir, this.rootRule.TileId));

        RuleCollectionToPrototypeIdPair verticalTopEndPair = new RuleCollectionToPrototypeIdPair(topMiddleAir.TileId);
        verticalTopEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Left, RuleRequirement.MustBeAir, this.rootRule.TileId));
        verticalTopEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Right, RuleRequirement.MustBeAir, this.rootRule.TileId));
        verticalTopEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Up, RuleRequirement.MustBeAir, this.rootRule.TileId));
        verticalTopEndPair.RuleCollection.Rules.Add(new RuleTileRule(Vector2Int.Down, RuleRequirement.MustBeSolid, this.rootRule.TileId));

        // Counting the air sides, the sixteen pairs cover each of the sixteen air/solid
        // combinations of the four neighbours exactly once: one with none, four with one, six with
        // two, four with three and one with four. Any cell's four-neighbour pattern therefore fits
        // the rules of exactly one pair.
        this.rootRule.RuleCollectionTileMapping.Add(topLeftPair);
        this.rootRule.RuleCollectionTileMapping.Add(topRightPair);
        this.rootRule.RuleCollectionTileMapping.Add(bottomLeftPair);
        this.rootRule.RuleCollectionTileMapping.Add(bottomRightPair);
        this.rootRule.RuleCollectionTileMapping.Add(topMiddlePair);
        this.rootRule.RuleCollectionTileMapping.Add(bottomMiddlePair);
        this.rootRule.RuleCollectionTileMapping.Add(middleRightPair);
        this.rootRule.RuleCollectionTileMapping.Add(middleLeftPair);
        this.rootRule.RuleCollectionTileMapping.Add(isolatedPair);
        this.rootRule.RuleCollectionTileMapping.Add(center);
        this.rootRule.RuleCollectionTileMapping.Add(twoWallPair);
        this.rootRule.RuleCollectionTileMapping.Add(twoAirPair);
        this.rootRule.RuleCollectionTileMapping.Add(verticalBottomEndPair);
        this.rootRule.RuleCollectionTileMapping.Add(verticalTopEndPair);
        this.rootRule.RuleCollectionTileMapping.Add(horizontalRightEndPair);
        this.rootRule.RuleCollectionTileMapping.Add(horizontalLeftEndPair);
      }
    }
    {

      // The map is built from the finished tileset; layer index 0 registered here is the one
      // addOrRemoveTile reads and writes.
      this.tileMap = new AutoTileMap(this.tileset);
      this.mainLayer = new AutoTileMapLayer();
      this.tileMap.AddLayer(0, this.mainLayer);

    }
    // Starts empty because the new map holds no tiles yet, so list and map agree from the outset.
    this.TERRIBLEBINDINGLIST = new ();

  }


  /// <summary>
  /// Loads the sprite through the asset cache by its special name, then wraps the handle's
  /// serialized reference id in a new SpriteTile. It registers that tile in the given tileset and
  /// returns it so the caller can read its TileId.
  /// </summary>
  private SpriteTile AddSpriteTileToTileset(TilesetDefinition tileset, string spriteFriendlyName, IAssetCacheSystem assetCacheSystem)
  {
    ObjectHandle<SpriteImage> spriteHandle;
    spriteHandle = assetCacheSystem.LoadAssetBySpecialName<SpriteImage>(spriteFriendlyName);

    SpriteTile newSpriteTile = new SpriteTile(spriteHandle.SerializedReferenceId);
    tileset.AddTilePrototype(newSpriteTile);
    return newSpriteTile;
  }

  /// <summary>
  /// Returns the handle for a sprite image id. The first request for an id loads it through the
  /// asset cache and stores it; later requests for the same id are served from imageHandleCache.
  /// </summary>
  private ObjectHandle<SpriteImage> GetImageFromCache(ulong spriteImageId)
  {
    ObjectHandle<SpriteImage> handle = null;
    if (!this.imageHandleCache.TryGetValue(spriteImageId, out handle))
    {
      // Load and add to cache
      handle = this.assetCache.LoadObject<SpriteImage>(spriteImageId);
      // The key was just found absent, so this indexer assignment adds a new entry rather than
      // replacing one.
      this.imageHandleCache[spriteImageId] = handle;
    }

    return handle;
  }

  /// <summary>
  /// Click handler that converts the release point on the sending control into a tile cell and
  /// toggles that cell on layer 0. The sender must be a UIControl, or the cast throws
  /// InvalidCastException.
  /// </summary>
  public void addOrRemoveTile(object sender, ScreenLocationClickedArgs e)
  {
    UIControl obj = (UIControl)sender;
    Vector2 relative = e.RelativeToUIReleaseLocation;

    // Dividing by the control's actual size turns the release point into a fraction of the
    // control; for example, X = 150 on a control 300 wide gives 0.5.
    float relativeX = relative.X / obj.ActualWidth;
    float relativeY = -relative.Y / obj.ActualHeight; // flip bc ur clicking top left origin

    // Scaling by TEMP_TileVM's panel tile counts and casting truncates toward zero. With a panel
    // 10 tiles wide, 0.5 gives x = 5; with a panel 10 tiles high, a negated Y fraction of -0.35
    // gives y = -3, not -4.
    int x = (int)(relativeX * TEMP_TileVM.PanelTileWidth);
    int y = (int)(relativeY * TEMP_TileVM.PanelTileHeight);

    // A null result is treated as an empty cell, and that null check alone decides between
    // removing and adding.
    TileMapTileData tileData = this.tileMap[0, x, y];
    if (tileData != null)
    { // if already exists, remove
      // The tile is removed from the map first. The view model whose TileIndex equals the same (x,
      // y) is then found and taken out of the list, keeping list and map in step.
      this.tileMap.RemoveTile(0, x, y);
      TEMP_TileVM toRemove = null;
      foreach (TEMP_TileVM tileVM in this.TERRIBLEBINDINGLIST)
      {
        // The target-typed new builds a value of TileIndex's type from (x, y), and Equals compares
        // it with each view model's index; the loop stops at the first match.
        if (tileVM.TileIndex.Equals(new (x, y)))
        {
          toRemove = tileVM;
          break;
        }
      }

      this.TERRIBLEBINDINGLIST.Remove(toRemove);
    }
    else
    { // if doesn't exist, add
      // Places the rule tile at the cell on layer 0. The returned tile data goes to the new
      // TEMP_TileVM along with the tileset and asset cache so it can resolve and show its sprite.
      var data = this.tileMap.SetTile(0, x, y, this.rootRule, true);


      // The new view model is created with the same (x, y) the removal branch later searches for,
      // so a second click on this cell finds and removes it.
      this.TERRIBLEBINDINGLIST.Add(new TEMP_TileVM(new (x, y), this.tileset, data, this.assetCache));
    }

    // update ALL the tiles
    foreach (TEMP_TileVM tileVM in this.TERRIBLEBINDINGLIST)
    {
      // Every tile view model refreshes, not just the toggled one. Placing or removing a tile
      // changes the neighbour pattern of the cells next to it, and so changes which rule pair, and
      // which sprite, applies to them.
      tileVM.UpdateFromTileChange();
    }
  }
}

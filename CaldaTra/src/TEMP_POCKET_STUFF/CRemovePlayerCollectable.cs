/*
 * Runs a collectable that swaps the player for a different prefab. It adds bag slots for idle and
 * collected animations, a collect sound and the replacement player prefab. startDeathAnimation
 * records where the player was and sets dying. Later Updates play the collected animation and the
 * sound once, and spawn an instance of the prefab. Once the current animation's length has passed,
 * the new player is snapped to a tile on tilemap layer 1, added to the scene, and started through
 * whichever known player controller it carries. This entity is then removed and force-unloaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CRemovePlayerCollectable : CScriptable
    {
        #region Properties Names       
		
		/// <summary>
		/// Bag keys for the two animation slots and the replacement player prefab. Each key is used
		/// both to create and to fetch its property.
		/// </summary>
		public const string PropertyBagNameRemovePlayerDefaultAnimation = "CRemovePlayerDefaultAnim";
		public const string PropertyBagNameRemovePlayerollectedAnimation = "CRemovePlayerCollectedAnimation";
		public const string PropertyBagNameRemovePlayerNewPlayerObject = "CRemovePlayerNewPlayerObj";
		
		/// <summary>
		/// Key for the collect sound slot. It is created after the other slots, inside the same
		/// one-time block.
		/// </summary>
		private const string PropertyNameCollectSound = "CRemovePlayerCollectSound";
		
        #endregion
        #region Properties
		
		private Property<ObjectHandle<AudioClip>> collectSound;
	
		
        private ObjectHandle<CPropertyBag> propBag;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;
		/// <summary>
		/// Holds the prefab the player turns into. A null value leaves the replacement steps out.
		/// </summary>
		private Property<ObjectHandle<PrefabWrapper>> newPlayerObjectProperty;
		
		/// <summary>
		/// The player's world position, recorded by startDeathAnimation. Update uses it as the spot
		/// for the replacement player.
		/// </summary>
		public Vector2 PlayerPosition
		{
			get;
			private set;
		}

		#endregion

        bool propertyBagInitialized = false;
        bool collisionRegistered = false;
        ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// dying begins the collect sequence. dyingtimepassed adds up milliseconds, and dead keeps
        /// the swap and removal to a single pass.
        /// </summary>
        public bool dying = false;
        private bool dead = false;
        private double dyingtimepassed = 0;
        private bool collectSoundStarted = false;
	
		
		public event EventHandler coinDeadEvent;
		
        public CRemovePlayerCollectable(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// The base call binds EntityHandle, which InitializePropertyBag needs to reach the
        /// property bag.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        public void InitializePropertyBag()
        {
            // Creates the prefab slot, the animation slots, their display names and the prefab
            // tooltip once, then fetches each one back. The sound slot is added last in the same
            // block.
            if (!propertyBagInitialized)
            {     
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
				
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameRemovePlayerNewPlayerObject, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRemovePlayerDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRemovePlayerollectedAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRemovePlayerDefaultAnimation] = "Default      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRemovePlayerollectedAnimation] = "Collected      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRemovePlayerNewPlayerObject] = "New Player      ";
				
				propBag.Ref.ToolTipMapping[PropertyBagNameRemovePlayerNewPlayerObject] = "Put an object here that you want your player to turn into when your player collects it. " +
																						"For it to really work you need to have a different player in this slot. ";
				
                        collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRemovePlayerollectedAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRemovePlayerDefaultAnimation, false);
				newPlayerObjectProperty = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameRemovePlayerNewPlayerObject, false);
				
				
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameCollectSound] = "Collected      ";
				collectSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, false);
            }

            // Set on every call, so later calls skip straight to applying the idle animation.
            propertyBagInitialized = true;

            CSpriteAnimator cSpriteAnimatorBase = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (cSpriteAnimatorBase != null)
            {
                // Only when an idle clip is assigned: it gets a cache handle, becomes
                // DefaultAnimation and starts.
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    cSpriteAnimatorBase.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                    cSpriteAnimatorBase.StartAnimation(cSpriteAnimatorBase.DefaultAnimation.Ref, false, true, false, false, false);
                }
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
			
			var cSpriteAnimatorBase = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
			
            // If the entity has no collider yet, this check is retried each frame. The handler is
            // attached once one is found.
            if (!collisionRegistered)
            {
                ObjectHandle cCollider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (cCollider != null && cCollider.ReferenceIsValid)
                {
                    var realCol = cCollider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }

            // Retries initialization if no bag was fetched. The frame is skipped if the bag is
            // still missing.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                    return;
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            if (dying)
            {
				// Every link is checked, so when no collected clip is assigned the current
				// animation keeps playing.
				if (collectedAnimationProperty != null && collectedAnimationProperty.Value != null && collectedAnimationProperty.Value.Ref != null)
				{
					cSpriteAnimatorBase.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true);
				}
				
                // Adds the time since the last frame, so the total is the real time spent dying.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
				
				if (collectSound != null && collectSound.Value != null && collectSound.Value.ReferenceIsValid)
				{
						// collectSoundStarted limits playback to the first dying frame that has a
						// valid clip.
						if (!collectSoundStarted)
						{
							systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(collectSound.Value.Ref);
							collectSoundStarted = true;
						}
				}

				// All of the replacement work, including the timed swap and this entity's removal,
				// sits inside this check for an assigned prefab.
				if (newPlayerObjectProperty != null && newPlayerObjectProperty.Value != null)
				{
					
					var newPlayerObjectPrefab = newPlayerObjectProperty.Value;
					
					// The asset cache creates a fresh instance from the project prefab. The
					// wrapped object is the new player entity.
					PrefabWrapper newPlayerInstance = 
						systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(newPlayerObjectPrefab.Ref);
					
					// The handle comes from the asset cache of the instance's own system provider,
					// then is cast to an entity handle so its components can be read.
					ObjectHandle<EntityBase> player = (ObjectHandle<EntityBase>)
						newPlayerInstance.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(
						newPlayerInstance.WrappedObject.BaseRef);
					
					// A copy of the position recorded when the collect started, used for the tile
					// lookup below.
					var pos = new Vector2(
						PlayerPosition.X, 
						PlayerPosition.Y);
					
	                // The current animation's length in seconds, times 1000, gives the millisecond
	                // limit. With MaxDuration 0.5 and 25 ms frames, 20 frames give exactly 500,
	                // which is not greater, so the swap happens on frame 21.
	                if (dyingtimepassed > (cSpriteAnimatorBase.CurrentAnimation.Ref.MaxDuration * 1000) && !dead)
					{
						// The scene's tilemap is looked up through its base type and cast back.
						// The new player is then placed on that map's layer at index 1.
						ObjectHandle<CTileMap> activeTilemap = 
							EntityHandle.Ref.ParentScene.Ref
							.FindComponentOfBaseType<CTileMap>() as ObjectHandle<CTileMap>;
						
						ObjectHandle<CTileMapLayer> activeLayer = activeTilemap.Ref.GetLayer(1);
						
						var newPlayerTile = player.Ref.GetComponent<CTileMapTile>();
						
						// Converts the recorded position to a tile index and back to a world
						// position, so the new player lands on that tile's position instead of the
						// exact point where the collect happened.
						Vector2 posSanpped = activeLayer.Ref.GetWorldPositionForTileIndex(activeLayer.Ref.GetTileIndexForWorldPosition(pos));
						
						Vector3 trans = new Vector3(posSanpped.X, 
													posSanpped.Y, 
													0);
						
						// The same tile index is looked up again to set the tile component's grid
						// coordinates.
						Point t = activeLayer.Ref.GetTileIndexForWorldPosition(pos);
						
						newPlayerTile.Ref.TileX = t.X;
						newPlayerTile.Ref.TileY = t.Y;
						
						var test = activeLayer.Ref.GetClickedTile(pos);
						
						// The snapped position becomes the transform position, with Z set to 0.
						player.Ref.GetComponent<CTransform>().Ref.Position = trans;
						
						// Registers the new player's tile component with the layer at the
						// coordinates set above, before the entity joins the scene.
						activeLayer.Ref.SetTile(newPlayerTile.Ref);
						
						// The new player is added to the scene before any LevelStart call, so each
						// controller starts while already in the scene.
						EntityHandle.Ref.ParentScene.Ref.AddEntity(player);

						
						// Each known controller type (platforming, shooting, running, flying, two
						// RPG variants and maze) is fetched in turn. LevelStart runs on every one
						// that has a valid reference.
						ObjectHandle<PlatformingPlayer> cPPlayer = player.Ref.GetComponent<PlatformingPlayer>();
						if (cPPlayer != null && cPPlayer.ReferenceIsValid)
						{
							cPPlayer.Ref.LevelStart();
						}
						ObjectHandle<CShootingPlayer_V2> cSPlayer = player.Ref.GetComponent<CShootingPlayer_V2>();
						if (cSPlayer != null && cSPlayer.ReferenceIsValid)
						{
							cSPlayer.Ref.LevelStart();
						}
						ObjectHandle<CRunningPlayer> cRPlayer = player.Ref.GetComponent<CRunningPlayer>();
						if (cRPlayer != null && cRPlayer.ReferenceIsValid)
						{
							cRPlayer.Ref.LevelStart();
						}
						ObjectHandle<CFlyingPlayer> cFPlayer = player.Ref.GetComponent<CFlyingPlayer>();
						if (cFPlayer != null && cFPlayer.ReferenceIsValid)
						{
							cFPlayer.Ref.LevelStart();
						}
						ObjectHandle<CRPGPlayer> cRPGPlayer = player.Ref.GetComponent<CRPGPlayer>();
						if (cRPGPlayer != null && cRPGPlayer.ReferenceIsValid)
						{
							cRPGPlayer.Ref.LevelStart();
						}
						ObjectHandle<CRPGPlayer_SpriteBased> cRPGPlayer_1 = player.Ref.GetComponent<CRPGPlayer_SpriteBased>();
						if (cRPGPlayer_1 != null && cRPGPlayer_1.ReferenceIsValid)
						{
							cRPGPlayer_1.Ref.LevelStart();
						}
						ObjectHandle<CMazePlayer> cMazePlayer = player.Ref.GetComponent<CMazePlayer>();
						if (cMazePlayer != null && cMazePlayer.ReferenceIsValid)
						{
							cMazePlayer.Ref.LevelStart();
						}
						
						
						// dead is set before removal so later Updates cannot repeat the swap. This
						// entity is then removed and its component unloaded.
						dead = true;
						EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
						systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
					}
					
                }
            }
            else
            {
                // The idle animation loops only when one is assigned and a sprite animator is present.
                if (cSpriteAnimatorBase != null && idleAnimationProperty != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    cSpriteAnimatorBase.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                }
			}
		}

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }
		
		/// <summary>
		/// Records the player's position for the replacement player and sets dying. The spawn
		/// happens in later Updates.
		/// </summary>
		public void startDeathAnimation(Vector2 playerPosition)
		{
			dying = true;
			PlayerPosition = playerPosition;
		}
    }	
}

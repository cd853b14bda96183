/*
 * Scene component that plays a configured sound once a player-controlled entity touches it, then
 * removes its own entity. Update drives everything: it fetches the property bag, rigid body and a
 * collider on demand, and subscribes to the collider's collision event once. While the level runs,
 * it watches the dying flag, which a collision or startDeathAnimation sets. LevelStart and
 * LevelEnd switch between running and editor behaviour. The property bag supplies the editor
 * animation, the in-game animation and the sound settings. The editor animation plays outside a
 * running level and the in-game one during it.
 */
namespace CaldaTra.TEMP_POCKET_STUFF;

using CaldaTra;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;

using CaldaTra.TEMP_POCKET_STUFF.ScriptingPropertyWrappers;

using Microsoft.Xna.Framework;

public class CAudioTrigger : CScriptable, IGameStateMessageHandler
{
	/// <summary>
	/// Set by LevelStart and cleared by LevelEnd; it chooses between the in-game and editor
	/// branches of Update.
	/// </summary>
	private bool gameRunning = false;
	public const string PropBagNameEditorAnim = "CAudioTriggerEditorAnimation";
	public const string PropBagNameInGameAnim = "CAudioTriggerGameAnimation";
	/// <summary>
	/// Guards the one-time playback. Nothing in this class resets it, so an instance plays its
	/// sound at most once.
	/// </summary>
	public bool soundStarted = false;

	private const string PropNameSoundToPlay = "CAudioTriggerGenericSoundToPlay";
	private Property<AudioClipToPlayScriptProperty> soundToPlay;

	private ObjectHandle<CPropertyBag> propBag;
	private Property<ObjectHandle<SpriteAnimation>> editorAnimationProperty;
	private Property<ObjectHandle<SpriteAnimation>> inGameAnimationProperty;
	private bool propertyBagInitialized = false;

	private bool collisionRegistered = false;

	private ObjectHandle<CRigidBody> rigidBody;

	/// <summary>
	/// dying requests removal. dead records that the removal has happened, so Update never removes
	/// the entity or unloads this component twice.
	/// </summary>
	public bool dying = false;
	private bool dead = false;
	private double dyingtimepassed = 0.0;



	private CSpriteAnimator animator;
	private PlayingAudioClip soundBeingPlayed;

	public CAudioTrigger(ISystemProvider systemProvider) : base(systemProvider)
	{
	}

	public override void OnAdded(EntityBase Entity)
	{
		base.OnAdded(Entity);

		InitializePropertyBag();        
	}

	public override void Update(GameTime time)
	{
		base.Update(time);

		// The bag may not exist yet when OnAdded runs, so each frame retries until it does. No
		// other step of Update runs before that.
		if(this.propBag == null)
		{
			InitializePropertyBag();

			if(this.propBag == null)
			{
				return;
			}
		}

		if(this.rigidBody == null)
		{
			this.rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
		}

		// Subscribes only once. If no collider component is present yet, the lookup repeats on
		// every frame.
		if(!collisionRegistered)
		{
			ObjectHandle colliderHandle = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

			if(colliderHandle != null && colliderHandle.ReferenceIsValid)
			{
				IComponentCollider collider = colliderHandle.BaseRef as IComponentCollider;
				collider.EntityCollisionEvent += RealCol_EntityCollisionEvent;
				collisionRegistered = true;
			}
		}


		if(gameRunning)
		{
			// StartAnimation is issued with the in-game clip on every frame while the level runs.
			if(animator != null && this.inGameAnimationProperty.Value != null && this.inGameAnimationProperty.Value.ReferenceIsValid)
			{
				animator.StartAnimation(this.inGameAnimationProperty.Value.Ref, false, false, true, false, false);
			}

			if(this.dying && !this.dead)
			{
				// Playback starts only when a clip is assigned and loaded. Otherwise soundStarted
				// stays false and the trigger is removed on this same frame.
				if(soundToPlay != null && soundToPlay.Value != null && soundToPlay.Value.ClipToPlay != null && !soundToPlay.Value.ClipToPlay.LoadFailed && !soundStarted)
				{
					this.soundBeingPlayed = this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(soundToPlay.Value.ClipToPlay.ReferencedAsset, soundToPlay.Value.Loop, false);
					this.soundStarted = true;
				}

                bool doneWithThing = false;
				// Removal happens at once when no sound was started. For a non-looping sound it
				// waits until the clip reports Finished, Stopped or Paused. A looping clip never
				// meets this test, so such a trigger stays in the scene.
				if(!soundStarted)
				{
					doneWithThing = true; 
				}
				else if(soundBeingPlayed != null && !soundBeingPlayed.IsLooping)
				{
					if(soundBeingPlayed.Status == PlayingAudioClip.ClipStatus.Finished || soundBeingPlayed.Status == PlayingAudioClip.ClipStatus.Stopped || soundBeingPlayed.Status == PlayingAudioClip.ClipStatus.Paused)
					{
						doneWithThing = true; 
					}
				}


                if(doneWithThing && !dead)
                {
					// Removes the entity from its scene and asks the asset cache to unload this
					// component. The return keeps the rest of Update away from the removed entity.
					this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
					this.systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
					this.dead = true;
					return;
				}
			}

		}
		else
		{
			if(animator != null && this.editorAnimationProperty.Value != null && this.editorAnimationProperty.Value.ReferenceIsValid)
			{
				animator.StartAnimation(this.editorAnimationProperty.Value.Ref, false, true, false, false, false);
			}
		}
	}

	/// <summary>
	/// Marks the trigger as dying when the colliding entity has a valid handle to any of the seven
	/// player controller components; other collisions are ignored. The actual removal waits for an
	/// Update call made while the level is running.
	/// </summary>
	private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
	{
		ObjectHandle<PlatformingPlayer> playerPlatformingComponents = e.CollidedEntity.GetComponent<PlatformingPlayer>();
		ObjectHandle<CShootingPlayer_V2> playerShootingComponents = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();
		ObjectHandle<CRunningPlayer> playerRunningComponent = e.CollidedEntity.GetComponent<CRunningPlayer>();
		ObjectHandle<CFlyingPlayer> playerFlyingComponent = e.CollidedEntity.GetComponent<CFlyingPlayer>();
		ObjectHandle<CRPGPlayer_SpriteBased> playerRPGComponent = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
		ObjectHandle<CMazePlayer> mazeComponent = e.CollidedEntity.GetComponent<CMazePlayer>();
		ObjectHandle<CRPGPlayer> rpgControllerComponent = e.CollidedEntity.GetComponent<CRPGPlayer>();

		if((playerPlatformingComponents != null && playerPlatformingComponents.ReferenceIsValid) || (playerShootingComponents != null && playerShootingComponents.ReferenceIsValid) || (playerRunningComponent != null && playerRunningComponent.ReferenceIsValid) || (playerFlyingComponent != null && playerFlyingComponent.ReferenceIsValid) || (playerRPGComponent != null && playerRPGComponent.ReferenceIsValid) || (mazeComponent != null && mazeComponent.ReferenceIsValid) || (rpgControllerComponent != null && rpgControllerComponent.ReferenceIsValid))
		{
			if(!this.dying)
			{
				this.dying = true;
			}
		}
	}

	public void startDeathAnimation()
	{
		this.dying = true;
	}

	public void LevelStart()
	{
		this.gameRunning = true;
	}
	/// <summary>
	/// Stops and drops any clip still playing, so it does not outlive the level. soundStarted is
	/// left as it was.
	/// </summary>
	public void LevelEnd()
	{
		this.gameRunning = false;

		if(this.soundBeingPlayed != null)
		{
			this.soundBeingPlayed.Stop();
			this.soundBeingPlayed = null;
		}
	}

	/// <summary>
	/// Creates the three editor-visible properties and caches their Property wrappers. If the
	/// entity has no valid property bag, it returns with propertyBagInitialized still false, so
	/// Update calls it again. After a successful call, later calls skip creation but still look up
	/// the sprite animator again.
	/// </summary>
	public void InitializePropertyBag()
	{
		if(!propertyBagInitialized)
		{
			//INIT  PROP BAG AND PROPERTIES
			this.propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
			if(this.propBag == null || !this.propBag.ReferenceIsValid)
			{
				this.propBag = null;
				return;
			}

			this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CAudioTrigger.PropBagNameEditorAnim, "", "", true, false, false, null);
			this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CAudioTrigger.PropBagNameInGameAnim, "", "", true, false, false, null);

			this.propBag.Ref.FriendlyNameMapping[PropBagNameEditorAnim] = "Editor    ";
			this.propBag.Ref.FriendlyNameMapping[PropBagNameInGameAnim] = "In Game   ";

			this.inGameAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameInGameAnim, false);
			this.editorAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropBagNameEditorAnim, false);

			this.propBag.Ref.CreateProperty<AudioClipToPlayScriptProperty>(PropNameSoundToPlay, "", "", true, false, false, null);
			this.propBag.Ref.FriendlyNameMapping[PropNameSoundToPlay] = "Audio to Play";
			this.soundToPlay = this.propBag.Ref.GetProperty<AudioClipToPlayScriptProperty>(PropNameSoundToPlay, false);
		}
        this.propertyBagInitialized = true;

		// The animator is optional. When one is present and an editor animation is set, that
		// animation becomes the default through an asset-cache handle and starts at once.
		ObjectHandle<CSpriteAnimator> animatorHandle = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>();
		animator = (animatorHandle != null && animatorHandle.ReferenceIsValid) ? animatorHandle.Ref : null;
		if(animator != null)
		{
			ObjectHandle<SpriteAnimation> h = this.editorAnimationProperty.Value;

			if(h != null && h.ReferenceIsValid)
			{
				this.animator.DefaultAnimation = this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(this.editorAnimationProperty.Value.Ref);
				this.animator.StartAnimation(this.animator.DefaultAnimation.Ref, true, true, false, false, false);
			}
		}
	}
}

/*
 * Runs a collectable key on its entity. When the component is attached, it adds slots for an idle
 * animation, a collected animation and a collect sound to the entity's property bag, and starts
 * the idle animation if one is set. Every Update hooks the collider's collision event once a
 * collider exists and keeps the idle animation running. After startDeathAnimation sets dying,
 * later Updates switch to the collected animation and play the sound once. They also add up
 * elapsed milliseconds until the current animation's length has passed, then remove the entity
 * from its scene and force-unload this component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CKeyBehavior : CScriptable
    {
        #region Properties Names       

        /// <summary>
        /// Keys that name the two animation slots in the property bag. The same key is used to
        /// create each slot and to fetch it again, so both uses must stay in step.
        /// </summary>
        public const string PropertyBagNameCollectableDefaultAnimation = "Coin Default Animation";
        public const string PropertyBagNameCollectableCollectedAnimation = "CCollectibleCollectedAnimation";


		private const string PropertyNameCollectSound = "CKeyCollectSound";

        #endregion
        #region Properties
		
        /// <summary>
        /// These hold the bag's property objects rather than copies of their values, so Update sees
        /// whatever animation or clip is assigned in the bag at the time it runs.
        /// </summary>
        private Property<ObjectHandle<AudioClip>> collectSound;
        private ObjectHandle<CPropertyBag> propBag;
        public Property<int> value;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;

        #endregion

        /// <summary>
        /// propertyBagInitialized keeps the CreateProperty calls to a single run.
        /// collisionRegistered keeps the collision handler from being added again on each frame.
        /// </summary>
        bool propertyBagInitialized = false;
        bool collisionRegistered = false;
        ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// dying is the public switch that begins the collect sequence. dyingtimepassed counts
        /// milliseconds from that point, and dead stops the removal step from running a second
        /// time.
        /// </summary>
        public bool dying = false;
        private bool dead = false;
        private double dyingtimepassed = 0;
		
		/// <summary>
		/// Makes sure the collect sound starts only on the first dying frame, not on every frame.
		/// </summary>
		private bool collectSoundStarted = false;
	
		
        public CKeyBehavior(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// The base class runs first, so EntityHandle already points at the new owner before the
        /// property bag is read from it.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        public void InitializePropertyBag()
        {
            // The slots are created only once. Any later call skips this block and only re-applies
            // the idle animation.
            if (!propertyBagInitialized)
            {
			    propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableCollectedAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectableDefaultAnimation] = "Default      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectableCollectedAnimation] = "Collected      ";
                collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableCollectedAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableDefaultAnimation, false);
				
				
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameCollectSound] = "Collected      ";
				collectSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, false);
            }

            // This is set outside the guard, so it is true after any call. The animator setup
            // below runs on every call.
            propertyBagInitialized = true;

            CSpriteAnimator cSpriteAnimatorBase = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (cSpriteAnimatorBase != null)
            {
                // The idle clip goes through the asset cache so the animator holds a cache handle
                // for it. It then becomes the DefaultAnimation and starts right away.
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    cSpriteAnimatorBase.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                    cSpriteAnimatorBase.StartAnimation(cSpriteAnimatorBase.DefaultAnimation.Ref, false, true, false, false, false);
                }
            }
        }

        /// <summary>
        /// The sprite animator is fetched again on each frame rather than cached, so this always
        /// uses the entity's current component.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            var cSpriteAnimatorBase = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // If no collider exists yet, this check runs again on the next frame. The handler is
            // added the first time a valid collider is found.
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

            // Covers an Update that arrives before any bag was fetched. Initialization is retried,
            // and this frame is skipped if it is still missing.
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

            // Once dying is set, the idle branch no longer runs, so the collected animation is not
            // replaced by the idle loop.
            if (dying)
            {
                if (collectedAnimationProperty != null && collectedAnimationProperty.Value != null && collectedAnimationProperty.Value.Ref != null)
                {
                    cSpriteAnimatorBase.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true);
                }

                // ElapsedGameTime is the time since the last frame, so this adds up to the real
                // time spent dying.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
				
				// Every link in the chain is checked, so a missing clip simply means no sound
				// plays.
				if (collectSound != null && collectSound.Value != null && collectSound.Value.ReferenceIsValid && !collectSoundStarted)
				{
					systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(collectSound.Value.Ref);
					collectSoundStarted = true;
				}
				
				
                // MaxDuration is multiplied by 1000 to compare with the millisecond count. For
                // example, with MaxDuration 0.5 and 20 ms frames, 500 ms is not greater than 500,
                // so removal happens on frame 26 at 520 ms.
                if (dyingtimepassed > (cSpriteAnimatorBase.CurrentAnimation.Ref.MaxDuration * 1000) && !dead)
                {
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    dead = true;
                }
            }
            else if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                // Only runs when an idle animation is assigned.
                cSpriteAnimatorBase.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
            }
        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }
		
		/// <summary>
		/// Only sets the flag. The animation, sound and removal all start on the next Update.
		/// </summary>
		public void startDeathAnimation()
		{
            dying = true;
		}
    }
}

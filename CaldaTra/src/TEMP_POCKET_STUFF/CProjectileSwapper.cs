/*
 * Acts as a collectible that carries a replacement projectile prefab and attack interval, exposed
 * through getNewProjectile and getNewAttackInterval. Its settings are created once in the entity's
 * property bag, starting from OnAdded. Each Update replays the idle animation until
 * startDeathAnimation sets dying. From then on it plays the collected animation and sound, counts
 * the elapsed time and removes its entity from the scene once the current animation has had time
 * to finish. A collision subscription is made, but its handler is empty.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Audio;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CProjectileSwapper : CScriptable
    {
        public const string PropertyBagNameNewAttackInterval = "CProjectileSwapperAttackInterval";
        public const string PropertyBagNameDefaultAnimation = "CProjSwapperIdleAnim";
        public const string PropertyBagNameCollectedAnimation = "CProjSwapperCollectedAnim";
        public const string PropertyBagNameNewProjectile = "CProjSwapperNewProjectile";
        private const string PropertyNameCollectSound = "CProjectileSwapperCollectSound";

        private Property<ObjectHandle<AudioClip>> collectSound;

        /// <summary>
        /// The bag default is 1f, the same value getNewAttackInterval returns when the bag was
        /// never set up.
        /// </summary>
        public Property<float> attackInterval { get; set; }
        public Property<ObjectHandle<PrefabWrapper>> projectile { get; set; }

        public CProjectileSwapper(ISystemProvider systemProvider) : base(systemProvider)
        {
        }
        private ObjectHandle<CPropertyBag> propBag;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;

        private bool propertyBagInitialized = false;
        private bool collisionRegistered;
        ObjectHandle<CRigidBody> rigidBody;
        /// <summary>
        /// This flag only ever turns on: startDeathAnimation sets it and nothing shown clears it.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Update keeps running while dying, so this flag stops the entity from being removed and
        /// unloaded more than once.
        /// </summary>
        private bool dead = false;
        /// <summary>
        /// Counts milliseconds spent dying, built up from each frame's elapsed game time.
        /// </summary>
        private double dyingtimepassed = 0;
        /// <summary>
        /// Makes the collect sound play once per death even though the dying branch runs every
        /// frame.
        /// </summary>
        private bool collectSoundStarted;

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// The bag entries are created only on the first call. The idle animation set-up after the
        /// guard runs on every call and only when an animator and a valid idle animation exist.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty(PropertyBagNameNewAttackInterval, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation, "", "", true, false, false, (SpriteAnimation)null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectedAnimation, "", "", true, false, false, (SpriteAnimation)null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameNewProjectile, "", "", true, false, false, (PrefabWrapper)null);

                propBag.Ref.FriendlyNameMapping[PropertyBagNameDefaultAnimation] = "Default         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectedAnimation] = "Collected       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNewAttackInterval] = "Attack Interval";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNewProjectile] = "Projectile";

                propBag.Ref.ToolTipMapping[PropertyBagNameNewAttackInterval] = "This will set the cooldown on the player. If it is 1, then the player will be able to attack only once each second.";
                propBag.Ref.ToolTipMapping[PropertyBagNameNewProjectile] = "Put the thing that you want your player to be able to shoot here.";

                collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectedAnimation);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation);

                attackInterval = propBag.Ref.GetProperty<float>(PropertyBagNameNewAttackInterval);
                projectile = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameNewProjectile);

                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, "", "", true, false, false, defaultValue: (AudioClip)null);
                propBag.Ref.FriendlyNameMapping[PropertyNameCollectSound] = "Collected      ";
                collectSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound);
            }
            propertyBagInitialized = true;

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (animator != null && idleAnimationProperty.Value?.ReferenceIsValid == true)
            {
                animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }

        }


        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            base.Update(time);
            // The animator is read every frame and used without a null check in both branches
            // below.
            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // Subscribes once a valid collider is found. Because the handler is empty, the
            // subscription has no effect on the pickup.
            if (!collisionRegistered)
            {
                ObjectHandle collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (collider != null && collider.ReferenceIsValid)
                {
                    var realCol = collider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }

            if (propBag == null)
            {
                InitializePropertyBag();
                // Returning here also skips the dying countdown, so a pickup without a bag never
                // removes itself.
                if (propBag == null) return;
            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }
            if (dying) 
            {
                // Called every dying frame with force false, so it starts the collected animation
                // without restarting it each frame; skipped when no valid collected animation is set.
                if (collectedAnimationProperty.Value != null && collectedAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true, false, false);
                }

                // For example, at 60 frames per second each dying frame adds about 16.7 ms.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                if (collectSound != null && collectSound.Value != null && collectSound.Value.ReferenceIsValid && !collectSoundStarted)
                {
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(collectSound.Value.Ref, false, false);
                    collectSoundStarted = true;
                }

                // Removal waits for the current animation's full length. For example, a
                // MaxDuration of 0.5 removes the pickup after more than 500 ms of dying. With no
                // animation playing it goes at once.
                if (animator.CurrentAnimation == null || dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000))
                {
                    // The removal and unload run once. The animation and timer steps above keep
                    // running until Update stops being called.
                    if(dead == false)
                    {
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                        dead = true;
                    }
                    

                }

            }
            else {
                // Re-requested each idle frame without force, so a running loop keeps playing;
                // skipped when no valid idle animation is set.
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                }

            }
        }

        /// <summary>
        /// Returns null before the bag is set up. Otherwise it returns the stored handle, which may
        /// itself point to no prefab.
        /// </summary>
        public ObjectHandle<PrefabWrapper>  getNewProjectile() 
        {
            if(projectile != null) { return projectile.Value; }
            return null;
        }
        public float getNewAttackInterval()
        {
            // Both properties are assigned in the same block, so a non-null projectile means
            // attackInterval is set too.
            if (projectile != null) { return attackInterval.Value; }
            return 1f;
        }
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }
        /// <summary>
        /// This only sets the flag. The animation, sound, timing and removal all happen in later
        /// Update calls.
        /// </summary>
        public void startDeathAnimation() 
        {
            dying = true;    
        }
    }

}

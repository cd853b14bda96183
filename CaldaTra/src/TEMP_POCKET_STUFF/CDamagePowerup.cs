/*
 * Turns an entity into a pickup that carries a damage increase and two sprite animations, one for
 * idle and one for collected, all stored in the entity's property bag. OnAdded creates those
 * properties once and starts the idle animation. Update subscribes to the entity's collider once,
 * retries setup if no bag handle is held, and then either keeps the idle animation going or runs
 * the dying sequence. startDeathAnimation only raises a flag. Update then plays the collected
 * animation and removes the entity once that animation's length has passed.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CDamagePowerup : CScriptable
    {
        public const string PropertyNameDamageValue = "CDamagePowerupValue";
        public const string PropertyBagNameDefaultAnimation = "CDamagePowerupIdleAnim";
        public const string PropertyBagNameCollectedAnimation = "CDamagePowerupCollectedAnim";

        /// <summary>
        /// Handle to the entity's CPropertyBag, where every value this component uses is stored.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        public Property<int> damageValue;

        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;

        /// <summary>
        /// Guards InitializePropertyBag so the properties are created only once per component
        /// instance.
        /// </summary>
        private bool propertyBagInitialized;
        private bool collisionRegistered;

        private ObjectHandle<CRigidBody> rigidBody;

        public bool dying;

        /// <summary>
        /// Set after the entity is removed, so removal and unloading happen only once even if
        /// Update keeps running.
        /// </summary>
        bool dead;

        /// <summary>
        /// Milliseconds accumulated since the dying sequence began.
        /// </summary>
        double dyingtimepassed;

        public CDamagePowerup(ISystemProvider systemProvider) : base (systemProvider)
        {
            
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
            
        }

        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // The damage increase defaults to 1 until a different value is set.
                propBag.Ref.CreateProperty<int>(PropertyNameDamageValue, string.Empty, string.Empty, true, false, false, 1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation, string.Empty, string.Empty, true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectedAnimation, string.Empty, string.Empty, true, false, false, null);


                // Display labels for the property keys, with their padding kept as written.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDefaultAnimation] = "Default         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectedAnimation] = "Collected       ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDamageValue] = "Damage Increase";

                propBag.Ref.ToolTipMapping[PropertyNameDamageValue] = "This is how much more damage the player will deal if it collects this power up.";

                // The Property objects are kept in fields so that later reads skip the lookup by
                // name.
                collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectedAnimation);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation);


                damageValue = propBag.Ref.GetProperty<int>(PropertyNameDamageValue);

            }
            // This is set outside the guard, so repeat calls skip property creation but still
            // re-apply the idle animation below.
            propertyBagInitialized = true;


            var spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>();
            var animator = spriteAnimator.Ref;
            if (animator != null)
            {
     
                // The idle animation is applied only when one is assigned and its reference still
                // resolves. It is fetched through the asset cache and becomes the animator's
                // default.
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);

                    animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
                }
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            var spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>();
            var animator = spriteAnimator.Ref;

            if (!collisionRegistered)
            {
                var collider = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (collider != null && collider.ReferenceIsValid )
                {
                    var realCol = collider.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;

                    collisionRegistered = true;

                }
            }


            // If no bag handle is held, setup is retried and this frame is skipped when it still
            // yields none.
            if (propBag == null) { InitializePropertyBag(); if (propBag == null) return; }

            if (rigidBody == null) { rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>(); }
            if (dying)
            {
                // This call runs on every frame while dying, not just once.
                animator.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true, false, false);
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                // MaxDuration is multiplied by 1000 to compare it with the millisecond counter.
                // For example, with 0.5 the entity goes after more than 500 ms, about 32 frames of
                // 16 ms.
                if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000  && !dead)
                {
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);

                    dead = true;
                }
            }
            else if (animator != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
            }
        }
        /// <summary>
        /// Returns 0 while the damage property has not been fetched yet.
        /// </summary>
        public int getDamageUpgradeValue()
        {
            if (damageValue != null)
                return damageValue.Value;
            else
                return 0;
        }
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }
        /// <summary>
        /// Only sets the flag; the animation and removal happen in later Update calls.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
   
        }
      
       
    }
}

/*
 * Collectable component that keeps a speed increase value and two sprite animations in the
 * entity's property bag, plays the idle animation until startDeathAnimation is called, then plays
 * the collected animation and removes the entity once that animation's duration has passed.
 * OnAdded sets up the bag, and Update retries that setup while no bag handle is held, hooks a
 * collider event once a collider exists, and caches the rigid body. The dying flag is the only
 * state shared between startDeathAnimation and Update, and dead stops removal from running twice.
 * getSpeedUpgradeValue reads the bag property and gives 0 before it is bound.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CSpeedUpgrade : CScriptable
    {
        #region Property Bag Fields

        // How much the player's speed will increase when they collect a speed upgrade
        public const string PropertyNameSpeedValue = "CMaxHealthUpgradeValue";

        // The animation that plays while the upgrade is idle
        public const string PropertyBagNameDefaultAnimation = "CMaxHealthUpgradeIdleAnim";

        // The animation that plays when the upgrade has been collected
        public const string PropertyBagNameCollectedAnimation = "CMaxHealthCollectedAnim";

        #endregion

        /// <summary>
        /// Handle to the entity's CPropertyBag; Update treats null as "not set up yet" and calls
        /// InitializePropertyBag again.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        // The property handle objects
        public Property<int> speedValue;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;

        /// <summary>
        /// Guards property creation so the three bag properties and their labels are set up only
        /// once.
        /// </summary>
        private bool propertyBagInitialized;
        /// <summary>
        /// Stays false until the entity has a valid collider, so Update keeps looking for one every
        /// frame until the handler is attached.
        /// </summary>
        private bool collisionRegistered;

        /// <summary>
        /// Fetched lazily on the first Update that gets past the property bag check.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;

        // Used to determine whether the death animation / removal has been done or not
        public bool dying;
        /// <summary>
        /// Set after the entity is removed, so later Updates, where dying is still true, do not
        /// remove or unload it again.
        /// </summary>
        private bool dead;
        /// <summary>
        /// Milliseconds summed from ElapsedGameTime since dying became true.
        /// </summary>
        private double dyingtimepassed;

        public CSpeedUpgrade(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        /// <summary>
        /// Runs the base handler first, then creates the bag properties and starts the idle
        /// animation if one is assigned.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        #region Property Bag Methods

        public void InitializePropertyBag()
        {
            if (!this.propertyBagInitialized)
            {
                // Pull out the property bag, as we need it a lot

                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

                // The speed value defaults to 1 and both animations to null, so nothing plays
                // until an animation is assigned in the bag.
                this.propBag.Ref.CreateProperty(PropertyNameSpeedValue, "", "", true, false, false, 1);
                this.propBag.Ref.CreateProperty(CSpeedUpgrade.PropertyBagNameDefaultAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.CreateProperty(CSpeedUpgrade.PropertyBagNameCollectedAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                
                // Friendly names and the tooltip are display labels, keyed by the same property
                // names used to create the properties.
                this.propBag.Ref.FriendlyNameMapping[CSpeedUpgrade.PropertyBagNameDefaultAnimation] = "Default         ";
                this.propBag.Ref.FriendlyNameMapping[CSpeedUpgrade.PropertyBagNameCollectedAnimation] = "Collected       ";
                this.propBag.Ref.FriendlyNameMapping[PropertyNameSpeedValue] = "Speed Increase";

                this.propBag.Ref.ToolTipMapping[PropertyNameSpeedValue] =
                    "This is how much the max speed of your player will increase when you collect it.";

                // Keeping the Property objects means later reads through .Value see whatever is
                // currently stored in the bag.
                this.collectedAnimationProperty =
                    this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CSpeedUpgrade.PropertyBagNameCollectedAnimation, false);
                this.idleAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CSpeedUpgrade.PropertyBagNameDefaultAnimation, false);
                this.speedValue = this.propBag.Ref.GetProperty<int>(PropertyNameSpeedValue, false);
            }

            // Set outside the if, so every later call skips creation and only restarts the idle
            // animation.
            this.propertyBagInitialized = true;

            CSpriteAnimator animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // The idle animation is used only when it is set and its reference is valid; the asset
            // cache hands back a handle that becomes the animator's default before it is started.
            if (animator != null && this.idleAnimationProperty.Value != null && this.idleAnimationProperty.Value.ReferenceIsValid)
            {
                animator.DefaultAnimation =
                    this.systemProvider.GetSystem<IAssetCacheSystem>()
                        .RequestHandleForAsset(this.idleAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }

        #endregion

        /// <summary>
        /// Order per frame: attach the collision handler, make sure the property bag exists, cache
        /// the rigid body, then run either the dying branch or the idle branch.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            CSpriteAnimator animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (!this.collisionRegistered)
            {
                // Looked up by base interface type, so any collider component implementing
                // IComponentCollider matches.
                ObjectHandle col = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));

                if (col != null && col.ReferenceIsValid)
                {
                    IComponentCollider realCol = col.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += this.RealCol_EntityCollisionEvent;
                    this.collisionRegistered = true;
                }
            }

            // Covers the case where OnAdded ran before the entity had a bag; the frame is skipped
            // until one is found.
            if (this.propBag == null)
            {
                this.InitializePropertyBag();

                if (this.propBag == null)
                {
                    return; // we still need one
                }
            }

            if (this.rigidBody == null)
            {
                this.rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            // dying is only set by startDeathAnimation, after which this branch runs on every
            // following frame.
            if (this.dying)
            {
                // Called every frame while dying; skipped when no valid collected animation is set.
                if (this.collectedAnimationProperty.Value != null && this.collectedAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.StartAnimation(this.collectedAnimationProperty.Value.Ref, false, false, true, false, false);
                }
                this.dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                // MaxDuration is multiplied by 1000 to compare with elapsed milliseconds, e.g. a
                // 0.5 duration removes the entity once more than 500 ms have passed. The dead flag
                // keeps removal and unload to a single time. With no animation playing it goes at once.
                if ((animator.CurrentAnimation == null || this.dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000) && !this.dead)
                {
                    // Removes the entity from its parent scene, then asks the asset cache to
                    // force-unload this component.
                    this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                    this.systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    this.dead = true;
                }
            }
            else
            {
                // Skipped when no valid idle animation is set, as in InitializePropertyBag.
                if (this.idleAnimationProperty.Value != null && this.idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.StartAnimation(this.idleAnimationProperty.Value.Ref, false, true, false, false, false);
                }
            }
        }

        /// <summary>
        /// Returns the bag's current value, or 0 when InitializePropertyBag has not bound the
        /// property yet.
        /// </summary>
        public int getSpeedUpgradeValue()
        {
            if (this.speedValue != null)
            {
                return this.speedValue.Value;
            }

            return 0;
        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }

        /// <summary>
        /// Only sets the flag; the collected animation and removal happen in later Update calls,
        /// and calling it again changes nothing.
        /// </summary>
        public void startDeathAnimation()
        {
            this.dying = true;
        }
    }
}

/*
 * Runs a max-health pickup on its entity. It adds an integer health amount (default 1) and idle
 * and collected animation slots to the entity's property bag, along with display names and a
 * tooltip. getHealthValueUpgrade lets other code read the amount. Each Update hooks the collider's
 * collision event once a collider exists and keeps the idle animation looping. After
 * startDeathAnimation sets dying, Update plays the collected animation until the current
 * animation's length has passed, then removes the entity and force-unloads this component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CMaxHealthUpgrade : CScriptable
    {
        #region Properties Names       

        /// <summary>
        /// Bag keys for the health amount and the two animation slots. Each key both creates its
        /// property and fetches it back.
        /// </summary>
        public const string PropertyNameHealthValue = "CMaxHealthUpgradeValue";
        public const string PropertyBagNameDefaultAnimation = "CMaxHealthUpgradeIdleAnim";
        public const string PropertyBagNameCollectedAnimation = "CMaxHealthCollectedAnim";

        #endregion
        #region Properties
		
		
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// The live bag property for the health amount. It stays null until InitializePropertyBag
        /// has run, and getHealthValueUpgrade relies on that.
        /// </summary>
        public Property<int> healthValue;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;

        #endregion

        /// <summary>
        /// One-time guards: the bag slots are created once, and the collision handler is added
        /// once.
        /// </summary>
        bool propertyBagInitialized = false;
        bool collisionRegistered = false;
        ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// dying begins the collect sequence. dyingtimepassed adds up milliseconds, and dead keeps
        /// the removal to a single pass.
        /// </summary>
        public bool dying = false;
        private bool dead = false;
        private double dyingtimepassed = 0;
	
		
        public CMaxHealthUpgrade(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// The base call binds EntityHandle, which InitializePropertyBag needs in order to find the
        /// property bag.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        public void InitializePropertyBag()
        {
            // On the first call, the slots are created with a default of 1 for the health amount
            // and null for both animations. Later calls only refresh the idle animation.
            if (!propertyBagInitialized)
            {
			    propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<int>(PropertyNameHealthValue, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectedAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDefaultAnimation] = "Default         ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectedAnimation] = "Collected       ";
                propBag.Ref.FriendlyNameMapping[PropertyNameHealthValue] = "Health Added";
                // This tooltip is shown for the health amount. It says the added health may exceed
                // the player's default health.
                propBag.Ref.ToolTipMapping[PropertyNameHealthValue] = "This is how much health will be added to your player when the player touches it. " +
                                                                      "It can go above the default health value set in the player object.";
                collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectedAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDefaultAnimation, false);
                healthValue = propBag.Ref.GetProperty<int>(PropertyNameHealthValue, false);
            }

            // Set on every call. The animator block below runs each time this method is called.
            propertyBagInitialized = true;

            CSpriteAnimator cSpriteAnimatorBase = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (cSpriteAnimatorBase != null)
            {
                // Applied only when an idle clip is assigned. The cache handle becomes the
                // animator's DefaultAnimation and starts immediately.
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

            // Until a valid collider exists, this check runs on every frame. The handler is
            // attached the first time one is found.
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

            // If no bag was fetched yet, initialization is retried. The frame is skipped if it
            // still failed.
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

            // While dying, the collected clip is requested on every frame instead of the idle
            // loop.
            if (dying)
            {
                cSpriteAnimatorBase.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true);

                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                // The duration in seconds times 1000 gives the millisecond limit. With MaxDuration
                // 1.2 and 16 ms frames, 75 frames reach exactly 1200, which is not greater, so
                // removal happens on frame 76 at 1216 ms.
                if (dyingtimepassed > (cSpriteAnimatorBase.CurrentAnimation.Ref.MaxDuration * 1000) && !dead)
                {
                    // dead is set before the removal calls, so a repeated Update cannot remove the
                    // entity twice.
                    dead = true;
                    EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                }
            }
            else if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                cSpriteAnimatorBase.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
            }
        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
        }
		
		/// <summary>
		/// Returns the health amount from the bag, or 0 before the property has been fetched. With
		/// the default setting, this returns 1.
		/// </summary>
		public int getHealthValueUpgrade()
		{
			if (healthValue != null)
			{
				
				return healthValue.Value;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Only sets the flag. The collected animation and removal happen over the following
		/// Updates.
		/// </summary>
		public void startDeathAnimation()
		{
            dying = true;
		}
    }
}

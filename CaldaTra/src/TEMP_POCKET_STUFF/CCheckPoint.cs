/*
 * Turns an entity into a respawn checkpoint whose animations and lives settings live in the
 * entity's property bag. InitializePropertyBag creates those properties once, caches the animator
 * and transform, and starts the default animation. Update retries that setup while propBag is null
 * and subscribes once to the collider's collision event. Once the public activated flag is true,
 * it plays the activating animation for its full duration and then switches to the activated
 * animation. Respawn spends a life when lives are enabled and clears canRespawn once the count
 * drops below zero.
 */
using System.Linq;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Physics;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// This component is used for defining checkpoints the player can use to respawn.
    /// </summary>
    public class CCheckPoint : CScriptable
    {
        public CCheckPoint(ISystemProvider systemProvider) : base(systemProvider)
        {
        }
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();

        }

        /// <summary>
        /// Clearing collisionRegistered makes the next Update subscribe to the collider's collision
        /// event again.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            collisionRegistered = false;
        }

        bool collisionRegistered = false;
        bool propertyBagInitialized = false;

        ObjectHandle<CRigidBody> rigidBody;
        CTransform transform;
        CSpriteAnimator animator;


        /// <summary>
        /// Starts true; only Respawn changes it, setting it to false once the lives count drops
        /// below zero.
        /// </summary>
        public bool canRespawn = true;

        /// <summary>
        /// Nothing in this class sets this; Update reads it to begin the activating-then-activated
        /// animation sequence.
        /// </summary>
        public bool activated;
        /// <summary>
        /// Accumulates milliseconds of elapsed game time while the activating animation plays, so
        /// Update can compare it with the animation's length.
        /// </summary>
        double activatingtimepassed = 0;
        bool activatedAnimationStarted;



        //PROPERTY BAGS!!!!!!

        public const string PropertyBagNameCheckPointLives = "CheckPoint Lives Property";

        public const string PropertyBagNameCheckPointUsesLives = "CheckPoint Uses Lives Property";

        public const string PropertyBagNameCheckPointDefaultAnimation = "CheckPoint Default Animation";
        public const string PropertyBagNameActivatedAnimation = "CCheckPointPlayerActivatedAnimation";
        public const string PropertyBagNameActivatingAnimation = "CCheckPointPlayerActivatingAnimation";


        public Property<int> checkPointLivesProperty;
        public Property<bool> checkPointUsesLivesProperty;

        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;

        public Property<ObjectHandle<SpriteAnimation>> activatedAnimationProperty;
        public Property<ObjectHandle<SpriteAnimation>> activatingAnimationProperty;
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// The property creation block runs only on the first call, but caching the animator and
        /// transform and starting the default animation run on every call.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                //Use the property bag component to create properties that you want to be saved.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCheckPointDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCheckPointDefaultAnimation] = "Default      ";
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCheckPointDefaultAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameActivatingAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameActivatingAnimation] = "Activating      ";
                activatingAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameActivatingAnimation, false);
                //Now that I have a reference to it I use the CreateProperty function that takes primitive types to create new properties.

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameActivatedAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameActivatedAnimation] = "Activated      ";
                activatedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameActivatedAnimation, false);

                propBag.Ref.CreateProperty<bool>(PropertyBagNameCheckPointUsesLives, "", "", true, false, false, false);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCheckPointUsesLives] = "Use Lives";
                propBag.Ref.ToolTipMapping[PropertyBagNameCheckPointUsesLives] = "If this is off can respawn unlimited times from this checkpoint.";
                checkPointUsesLivesProperty = propBag.Ref.GetProperty<bool>(PropertyBagNameCheckPointUsesLives, false);

                propBag.Ref.CreateProperty<int>(PropertyBagNameCheckPointLives, "", "", true, false, false, 0);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCheckPointLives] = "Lives";
                propBag.Ref.ToolTipMapping[PropertyBagNameCheckPointLives] = "Number of times you can respawn at this checkpoint until gameover.";
                checkPointLivesProperty = propBag.Ref.GetProperty<int>(PropertyBagNameCheckPointLives, false);

            }

            //Let everyone know the property bag has been initialized.
            propertyBagInitialized = true;

            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;


            if (animator != null)
            {
                // The default animation is applied only when the property holds a handle that
                // still refers to a valid asset; otherwise the animator keeps whatever it already
                // had.
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                    animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);

                }
            }
        }

        /// <summary>
        /// Plays the activating animation and then the activated animation once the checkpoint has been activated.
        /// </summary>
        /// <param name="time"></param>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // The animator is fetched again each frame rather than trusting the copy cached in
            // InitializePropertyBag.
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (!collisionRegistered)
            {
                //Just write the below lines for any component.
                ObjectHandle colObj = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (colObj != null && colObj.ReferenceIsValid)
                {
                    IComponentCollider realCol = colObj.BaseRef as IComponentCollider;
                    realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }
            // Update makes one more setup attempt and stops for this frame if there is still no
            // property bag, because every property used below comes from it.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }

            }



            // The rigid body handle is looked up only until one is stored.
            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            

            // The sequence runs once: activatedAnimationStarted is set when the activated
            // animation starts, which stops any further work here.
            if (activated)
            {
                if (!activatedAnimationStarted)
                {
                    if (activatingAnimationProperty != null)
                    {
                        if (activatingAnimationProperty.Value != null)
                        {
                            activatingtimepassed = activatingtimepassed + time.ElapsedGameTime.TotalMilliseconds;

                            // StartAnimation is called on every frame of the activating stage, not
                            // just the first.
                            animator.StartAnimation(activatingAnimationProperty.Value.Ref, false, false, false, false, false);

                            // MaxDuration is in seconds and the timer is in milliseconds, so it is
                            // scaled by 1000; for example a 0.8 second animation switches after
                            // more than 800 ms, roughly 49 frames at 60 frames per second.
                            if (activatingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                            {
                                if (activatedAnimationProperty != null)
                                {
                                    if (activatedAnimationProperty.Value != null)
                                    {
                                        // The activated animation becomes the animator's default
                                        // through the asset cache before it starts, and the flag
                                        // below ends the sequence.
                                        animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(activatedAnimationProperty.Value.Ref);
                                        animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
                                        activatedAnimationStarted = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no activating animation set, the checkpoint goes straight to
                            // the activated animation, and it does so only when one is set.
                            if (activatedAnimationProperty != null)
                            {
                                if (activatedAnimationProperty.Value != null)
                                {
                                    activatedAnimationStarted = true;
                                    animator.StartAnimation(activatedAnimationProperty.Value.Ref, false, true, false, false, false);
                                }
                            }
                        }



                    }


                }

            }

        }

        /// <summary>
        /// Returns the cached transform's position, or the origin when no transform was cached.
        /// </summary>
        public Vector3 getPosition()
        {
            if (transform != null)
            {
                return transform.Position;
            }
            return new Vector3(0, 0, 0);

        }


        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {

        }
        /// <summary>
        /// With Use Lives on and Lives set to 2, successive calls leave 1, then 0, then -1, and
        /// only the third call sets canRespawn to false. The count keeps decreasing on later calls
        /// and is written back to the saved property. With Use Lives off, nothing changes.
        /// </summary>
        public void Respawn()
        {
            if (checkPointUsesLivesProperty.Value)
            {
                checkPointLivesProperty.Value = checkPointLivesProperty.Value - 1;
                if (checkPointLivesProperty.Value < 0)
                {
                    canRespawn = false;
                }
            }

        }
    }
}

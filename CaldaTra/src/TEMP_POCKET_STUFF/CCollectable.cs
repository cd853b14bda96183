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
    /// This component is used to make the player able to collect it and it gives them money points.
    /// </summary>
    public class CCollectable : CScriptable
    {
        /// <summary>
        /// Coins are built with a system provider so they can reach engine systems such as the
        /// asset cache and audio.
        /// </summary>
        public CCollectable(ISystemProvider systemProvider) : base(systemProvider)
        {
        }
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();

        }

        /// <summary>
        /// Public so other code can see whether the pickup sound has played, and it makes sure the
        /// sound plays only once.
        /// </summary>
        public bool collectSoundStarted = false;

        public const string PropertyNameCoinValue = "Coin Value";
        public const string PropertyBagNameCollectableDefaultAnimation = "Coin Default Animation";
        public const string PropertyBagNameCollectableCollectedAnimation = "CCollectibleCollectedAnimation";
        private const string PropertyNameCollectSound = "CCollectablePropertyNameCollectSound";
        private Property<ObjectHandle<AudioClip>> collectSound;
        private ObjectHandle<CPropertyBag> propBag;

        public Property<int> value;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;
        bool propertyBagInitialized = false;

        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                //Use the property bag component to create properties that you want to be saved.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                //Now that I have a reference to it I use the CreateProperty function that takes primitive types to create new properties.
                propBag.Ref.CreateProperty<int>(PropertyNameCoinValue, "", "", true, false, false, 1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableDefaultAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableCollectedAnimation, "", "", true, false, false, null);

                //This is used to adjust the titling for the property when it's displayed
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectableDefaultAnimation] = "Default      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameCollectableCollectedAnimation] = "Collected      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameCoinValue] = "Coin Value      ";
                propBag.Ref.ToolTipMapping[PropertyNameCoinValue] = "This is how much money a coin is worth.";
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableDefaultAnimation, false);
                collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameCollectableCollectedAnimation, false);

                // The coin value defaults to 1 when the property has not been edited.
                value = propBag.Ref.GetProperty<int>(PropertyNameCoinValue, false);

                //Sound!
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameCollectSound] = "Collected      ";
                collectSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, false);

            }

            //Let everyone know the property bag has been initialized.
            propertyBagInitialized = true;

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            if (animator != null)
            {
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                    // The coin's default animation is started with a different first flag from the
                    // other components here.
                    animator.StartAnimation(animator.DefaultAnimation.Ref, true, true, false, false, false);

                }
            }
        }


        bool collisionRegistered = false;
        ObjectHandle<CRigidBody> rigidBody;



        /// <summary>
        /// This applies the rules that control how the collectable coins look and react.
        /// </summary>
        /// <param name="time"></param>
        public override void Update(GameTime time)
        {
            base.Update(time);

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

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
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }

            }

            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }
            

            // Dying is set by startDeathAnimation. Until then the idle animation is restarted
            // every frame when the idle property is set.
            if (dying)
            {
                if (!dead)
                {
                    if (collectedAnimationProperty != null)
                    {
                        if (collectedAnimationProperty.Value != null)
                        {
                            if (collectedAnimationProperty.Value.Ref != null)
                            {
                                // The collected animation is restarted each frame while dying, and
                                // the timer below decides when it is done.
                                animator.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true, false, false);

                            }
                        }

                    }

                    dyingtimepassed = dyingtimepassed + time.ElapsedGameTime.TotalMilliseconds;

                    if (collectSound != null)
                    {
                        if (collectSound.Value != null && collectSound.Value.ReferenceIsValid)
                        {
                            if (!collectSoundStarted)
                            {
                                systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(collectSound.Value.Ref, false, false);
                                collectSoundStarted = true;
                            }

                        }

                    }

                    //animator.CurrentAnimation.Ref.MaxDuration makes sure the animation has played all the way through.
                    //Times 1000(because I multiply this by the MaxDuration which is in seconds) makes the MaxDuration a MilliSeconds because my other variable is dyingtimepassed is in MilliSeconds.
                    if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                    {
                        // After the entity is removed, dead stops the removal from running again
                        // on any later Update.
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);

                        dead = true;

                    }

                }
            }
            else
            {
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                }
            }






        }

        /// <summary>
        /// Returns 0 when the value property has not been created yet.
        /// </summary>
        public int getValue()
        {
            if(value != null)
            {
                return value.Value;
            }
            return 0;
        }

        public bool dying = false;
        bool dead = false;
        double dyingtimepassed = 0;


        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {

        }
        /// <summary>
        /// Only sets the flag, and the animation, sound and removal happen in later Updates.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;

        }
    }
}

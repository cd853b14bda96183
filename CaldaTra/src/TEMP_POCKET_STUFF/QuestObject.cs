using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>An object that can be collected</summary>
    public class QuestObject : CScriptable
    {
        /// <summary>This is the name used in the property bag to store the animation used when this collectible is idle in the level.</summary>
        public const string PropertyBagNameCollectableDefaultAnimation = "Coin Default Animation";

        /// <summary>This is the name used in the property bag to store the animation used when this collectible is fully collected.</summary>
        public const string PropertyBagNameCollectableCollectedAnimation = "CCollectibleCollectedAnimation";

        /// <summary>
        /// This flag is set to "true" when the sound is started to play.
        /// Normally, this happens right when the object is full collected and is about to play it's "fully collected" animation for the user.
        /// </summary>
        public bool collectSoundStarted = false;

        /// <summary>The name to use for the sound to play when this collectible is collected.</summary>
        private const string PropertyNameCollectSound = "CCollectablePropertyNameCollectSound";

        /// <summary>The sound to play when this collectible is collected.</summary>
        private Property<ObjectHandle<AudioClip>> collectSound;

        /// <summary>
        /// Stays null until InitializePropertyBag finds the entity. Update uses it to detect an
        /// early creation and retry.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        /// <summary>
        /// The number of points this object is worth.
        /// </summary>
        public Property<int> value;

        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;

        private Property<ObjectHandle<SpriteAnimation>> collectedAnimationProperty;

        /// <summary>Flag indicating whether or not we have initialized our property bag.</summary>
        private bool propertyBagInitialized = false;

        /// <summary>
        /// Set only after a valid collider is found, so the subscription is attempted every update
        /// until it succeeds, and afterwards never repeated.
        /// </summary>
        private bool collisionRegistered;

        private ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// dying starts the collected sequence. dead marks that the entity has already been
        /// removed, which guards against removing it twice.
        /// </summary>
        public bool dying = false;
        public bool dead = false;
        /// <summary>
        /// Accumulated in milliseconds from the moment dying is first seen by Update.
        /// </summary>
        private double dyingtimepassed = 0;
        public bool readyToCollect = false;


        /// <summary>Constructor.</summary>
        /// <param name="systemProvider">The system provider.</param>
        public QuestObject(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        /// <summary>Called when this script is added to an entity.</summary>
        /// <param name="Entity">The Entity this script was added to.</param>
        public override void OnAdded(EntityBase Entity)
        {
            // The property bag is set up here, but Update repeats the attempt if propBag is still
            // null.
            base.OnAdded(Entity);

            // Initialize the property bag.
            InitializePropertyBag();
        }

        /// <summary>Called when we should initialize our property bag.</summary>
        public void InitializePropertyBag()
        {
            // Skipping creation on later calls avoids adding duplicate properties when Update
            // calls this again.
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (propBag == null)
                {
                    // Update will try again next time.
                    return;
                }

                // Create a animation property to use when defaulting.
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>("Coin Default Animation", "", "", true, false, false, null);

                // Create a animation property to use when collected.
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>("CCollectibleCollectedAnimation", "", "", true, false, false, null);

                // Set friendly names for the properties we just created.
                propBag.Ref.FriendlyNameMapping["Coin Default Animation"] = "Default      ";
                // The bag keys are written as literals here but must match the two PropertyBagName
                // constants above.
                propBag.Ref.FriendlyNameMapping["CCollectibleCollectedAnimation"] = "Collected      ";

                // Store a handles that point to these properties so they are easy to access from the script.
                collectedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CCollectibleCollectedAnimation", false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>("Coin Default Animation", false);

                // Create the collect sound property.
                propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, "", "", true, false, false, null);

                // Set friendly name for the sound property.
                propBag.Ref.FriendlyNameMapping[PropertyNameCollectSound] = "Collected      ";

                // Store a handle that points to this special property so its easy to access from the script.
                collectSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameCollectSound, false);
            }

            // We're done, this can no longer occur.
            propertyBagInitialized = true;


            // Get a handle to the animator.
            CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // The idle animation is started only when the property already holds a valid asset
            // reference. Otherwise the animator keeps its current default.
            if (spriteAnimator != null)
            {
                // Do we have a good handle?
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    // Fetches the handle through the asset cache instead of storing the property's
                    // handle directly.
                    spriteAnimator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                    spriteAnimator.StartAnimation(spriteAnimator.DefaultAnimation.Ref, true, true);
                }
            }
        }

        /// <summary>Called to update this script.</summary>
        /// <param name="time">The game time.</param>
        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            base.Update(time);
            // This is read before the null check on propBag. Later calls on spriteAnimator assume
            // the entity has a sprite animator.
            CSpriteAnimator spriteAnimator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (!collisionRegistered)
            {

                ObjectHandle cHandle = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if(cHandle != null && cHandle.ReferenceIsValid)
                {
                    IComponentCollider cCol = cHandle.BaseRef as IComponentCollider;
                    // The subscribed handler has an empty body, so collisions currently trigger
                    // nothing here.
                    cCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }
            // we re-initialize the entitys property bag if it does not exist,
            // because this object can be created to early
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    // We will just try again next time.
                    return;
                }
            }

            // Grab a rigid body if we can
            if (rigidBody == null)
            {
                rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
            }
            // Once dead is true, the else branch below runs instead and restarts the idle
            // animation request.
            if (dying && !dead)
            {
                // Initialize the dying animation
                bool hasCollectedAnimation = collectedAnimationProperty.Value != null && collectedAnimationProperty.Value.ReferenceIsValid;
                if (hasCollectedAnimation)
                {
                    spriteAnimator.StartAnimation(collectedAnimationProperty.Value.Ref, false, false, true);
                }
                // StartAnimation is called every frame while dying. The elapsed-time counter is
                // what ends the sequence.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
                // Play our sound if it is valid.
                if (collectSound != null &&
                    collectSound.Value != null &&
                    collectSound.Value.ReferenceIsValid &&
                    !collectSoundStarted)
                {
                    // Now it has started to play the collect sound.
                    systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(collectSound.Value.Ref, false, false);
                    // Set so the sound plays only once across the many frames of the dying phase.
                    collectSoundStarted = true;
                }
                // When the animation is done playing, remove the entity
                // friendly reminder: "dyingtimepassed" is in milliseconds, we have to convert animation stuffs from seconds to milliseconds
                if (!hasCollectedAnimation || dyingtimepassed > spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000)
                {

                    // Set just before removal so code that reads it can tell the item is finished.
                    readyToCollect = true;
                    if (!dead)
                    {
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        // Runs after removal from the scene. This script is also passed to the
                        // asset cache to unload.
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                        dead = true;
                        return;
                    }
                }
            }
            else
            {
                // Requests the idle animation every frame that is not dying, when one is assigned.
                if (idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
                {
                    spriteAnimator.StartAnimation(idleAnimationProperty.Value.Ref, false, true);
                }
            }
        }
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {


        }
        /// <summary>
        /// Sets only the flag. The animation, sound and removal all happen in later Update calls.
        /// </summary>
        public void startDeathAnimation()
        {
            dying = true;
        }
    }
}

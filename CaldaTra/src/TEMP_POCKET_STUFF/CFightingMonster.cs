/*
 * Drives a monster that winds up, charges sideways at the player, is stunned by walls, reacts to
 * hits and dies, all from one per-frame Update. Tuning values, animations, sounds and loot are
 * entries in the entity's CPropertyBag, which InitializePropertyBag creates once and binds to
 * fields; Update repeats the binding while propBag is still null. Each frame Update registers the
 * collision handler, finds the player, decides activation, then advances the wind-up, charge,
 * cooldown and stun timers before the death and damage handling. getHit and the collision handler
 * only set flags, health and velocity, and Update acts on those flags in later frames. Timers
 * count milliseconds from GameTime, and the properties given in seconds are multiplied by 1000
 * before comparison.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Behaviour state is a set of independent flags (activated, isWindingUp, chargeReady,
    /// charging, chargeIsOnCooldown, stunned, takeDamage, dying) that Update combines each frame;
    /// several can be true at once, for example stunned together with chargeIsOnCooldown.
    /// </summary>
    [System.ComponentModel.DisplayName("Fighting Monster - DEVELOPMENT TOOL. DO NOT USE.")]
    public class CFightingMonster : CScriptable
    {

        #region Properties

        //Current direction
        public const string PropertyNameCurrentDirection = "FightingMonsterCurrentDirection";
        // whether or not this enemy is currently pursuing the player, defaults to false
        private bool activated;
        // the velocity of this game object when wandering
        private float currentVelocityValue;
        /// True if the enemy has knocked back after charging and hitting a wall
        private bool hasKnockedBack;
        //The enemy is dead.
        public bool dying;
        // Whether or not enough time has passed so the monster is ready to charge
        private bool chargeReady;
        //The enemy is executing the wind up before a charge
        private bool isWindingUp;
        //The is the current time passed in the wind up
        private float windUpPassedTime;
        // Keep track of the direction the monster is currently moving
        public Vector2 CurrentDirection
        {
            // CurrentDirectionProperty is assigned in InitializeProperties, so reading or setting
            // CurrentDirection before that call meets a null field.
            get { return CurrentDirectionProperty.Value; }
            set { CurrentDirectionProperty.Value = value; }
        }
        //Actual metadata for the metadata property.
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;
        //Direction for the enemy to move in.
        private Property<Vector2> CurrentDirectionProperty;
        




        //velocity of the monster when it walks I believe.
        private float velocity;
        //Damage the monster does to the players health.
        private Property<float> damage;
        //health the monster has.
        public Property<int> health { get; private set; }
        //time to wind up before unleashing charge.
        private Property<float> windUpTime;
        //monster is dead and interior logic needs to be handled.
        private bool dead = false;
        //time passed since the monster started dying.
        private double dyingtimepassed;
        //Monster is currently charging.
        public bool charging { get; set; }
        //monster is blocking, NOT CURRENTLY IMPLEMENTED
        public bool blocking { get; private set; }
        //monster has taken damage recently.
        private bool takeDamage = false;
        //the time the monster has been taking damage.
        private float takeDamageTime;
        // the prefab the monster drops upon death.
        private Property<ObjectHandle<CaldaTra.Engine.ContentTypes.PrefabWrapper>> lootToDrop;
        // within this radius it starts to notice the players presence.
        private Property<float> aggroRadius;

        //holds the animation for idle right
        private Property<ObjectHandle<SpriteAnimation>> idleRightAnimProperty;
        //holds the animation for idle left
        private Property<ObjectHandle<SpriteAnimation>> idleLeftAnimProperty;
        //holds the animation for when the monster is in cooldown and cant pick a new angle to charge at. 
        private Property<ObjectHandle<SpriteAnimation>> chargeOnCoolDownAnimationProperty;
        //holds the animation for when the monster is taking damage
        private Property<ObjectHandle<SpriteAnimation>> TakeDamageAnimationProperty;
        //holds the animation for the wind up
        private Property<ObjectHandle<SpriteAnimation>> windUpLeftAnimationProperty;
        /// <summary>
        /// Right-facing counterpart of windUpLeftAnimationProperty; Update picks one of the two by
        /// whether CurrentDirection.X is exactly -1 or 1.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> windUpRightAnimationProperty;
        //holds the animation for the death scene.
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;

        //signifies whether the monsters collision handling has been handled
        private bool collisionRegistered;

        //makes sure the propertybag doesn't add duplicate properties
        private bool propertyBagInitialized;

        //the monster rigidbody allows it to move in the game world
        private ObjectHandle<CRigidBody> rigidBody;

    

        /// <summary>
        /// These strings are the keys into the entity's CPropertyBag; the CreateProperty,
        /// FriendlyNameMapping and GetProperty calls for one entry must all use the same constant
        /// to reach it.
        /// </summary>
        public const string PropertyBagIdleRightAnimation = "CFightingMonsterIdleRightAnimation";
        public const string PropertyBagIdleLeftAnimation = "CFightingMonsterIdleLeftAnimation";
        public const string PropertyBagChargeOnCoolDownAnimation = "CFightingMonsterChargeOnCooldownAnimation";

        /// <summary>
        /// Seconds the monster waits after a charge ends before the cooldown gate in Update opens
        /// again; the default of 2.5 means 2500 ms past chargeStoppedTime.
        /// </summary>
        public const string PropertyBagChargeCooldown = "CFightingMonsterChargeCooldown";
        private Property<float> chargeCooldown;

        /// <summary>
        /// Lets the death clip start only on the first dying frame, even though the dying branch
        /// runs every frame.
        /// </summary>
        private bool deathSoundStarted = false;

        public const string PropertyBagNameTakeDamageAnimation = "CFightingMonsterTakeDamageAnimation";
        public const string PropertyBagNameDeathAnimation = "CFightingMonsterDeathAnimation";
        public const string PropertyBagNameWindUpLeftAnimation = "CFightingMonsterWindUpLeftAnimation";
        public const string PropertyBagNameWindUpRightAnimation = "CFightingMonsterWindUpRightAnimation";



        /// <summary>
        /// The aggro radius is in world units; Update multiplies it by 100 to compare it with the
        /// scaled distance.
        /// </summary>
        public const string PropertyNameMonsterAggroRadius = "CFightingMonsterAggroRadius";
        public const string PropertyNameMonsterHealth = "FightingMonster Health";
        public const string PropertyNameWindUpTime = "FightingMonster Wind Up Time";
        public const string PropertyNameMonsterDamage = "FightingMonster Damage";
        public const string propertyNameLootProperty = "CightingMonsterLootObject";

        /// <summary>
        /// The charge animations are chosen by CurrentDirection.X while charging, unless a damage
        /// reaction is playing.
        /// </summary>
        public const string PropertyBagNameChargeRightAnimation = "CFightingMonsterChargeRightAnimation";
        public const string PropertyBagNameChargeLeftAnimation = "CFightingMonsterChargeLeftnimation";

        /// <summary>
        /// The stun animation is restarted on every frame the stunned branch runs.
        /// </summary>
        public const string PropertyBagNameStunAnimation = "CFightingMonsterStunAnimation";

        /// <summary>
        /// Horizontal speed set on the rigid body while charging; with the default of 6, a charge
        /// to the left sets Velocity.X to -6.
        /// </summary>
        public const string PropertyNameChargeSpeed = "CFightingBoolChargeSpeedProperty";
        private Property<float> chargeSpeedProperty;

        /// <summary>
        /// Seconds a charge lasts; the charge ends once timePassed exceeds chargeStartTimeStamp
        /// plus this value times 1000.
        /// </summary>
        public const string PropertyNameChargeInterval = "CFightingMonsterChargeInterval";
        private Property<float> chargeDurationProperty;

        /// <summary>
        /// Seconds the monster stays stunned after a wall hit, measured from stunStartTimeStamp.
        /// </summary>
        public const string propertyNameStunDuration = "CFightingMonsterStunDuration";
        private Property<float> stunDuration;

        // sound names
        private const string PropertyNameTakeDamageSound = "CFightingMonsterPropertyNameTakeDamage";
        /// <summary>
        /// These sound keys are private, so only this class creates and reads these bag entries.
        /// </summary>
        private const string PropertyNameDeathSound = "CFightingMonsterPropertyNameDeathSound";
        private const string PropertyNameChargeSound = "CFightingMonsterPropertyNameChargeSound";
        private const string PropertyNameWindUpSound = "CFightingMonsterPropertyNameWindUpSound";

        /// <summary>
        /// Cached in InitializePropertyBag; Update reads its Position to compute monsterPosition.
        /// </summary>
        private CTransform transform;

        /// <summary>
        /// Each clip is optional: every place that plays one checks the property, its Value and
        /// ReferenceIsValid before calling the audio system.
        /// </summary>
        private Property<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>> takeDamageSound;
        private Property<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>> deathSound;
        private Property<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>> chargeSound;
        private Property<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>> windUpSound;




        /// <summary>
        /// Uniform sprite scale; InitializePropertyBag raises it to at least 0.1 before applying it
        /// to X and Y.
        /// </summary>
        public const string PropertyBagNameScaleProperty = "CFightingMonsterScaleProperty";
        private Property<float> scaleProperty;

        /// <summary>
        /// Milliseconds accumulated since this component began updating; every timestamp in the
        /// charge, cooldown and stun logic is a reading of this counter.
        /// </summary>
        private float timePassed;

        //has the enemy wind up timer started
        private bool startWindUpTimer = false;
        /// <summary>
        /// Replaced with timePassed on the first stunned frame, before any comparison reads it.
        /// </summary>
        private float stunStartTimeStamp = 1000;
        /// <summary>
        /// Null until InitializePropertyBag runs; Update treats null here as the signal to retry
        /// initialization.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        private Property<ObjectHandle<SpriteAnimation>> stunAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> chargeRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> chargeLeftAnimationProperty;


        #endregion

        /// <summary>
        /// Found by searching the engine for an IPlayerComponent; cleared again if its BaseRef
        /// becomes null, so the search can restart.
        /// </summary>
        ObjectHandle playerReferenceHandle;
        ComponentBase playerReferenceComponent;
        /// <summary>
        /// Cached together with the handle when the player is found; it supplies the player's
        /// position on each frame.
        /// </summary>
        CTransform playerReferenceTransform;
        /// <summary>
        /// Counts search attempts while no player is held; after 1000 attempts Update stops
        /// searching until the player is lost and the counter is reset to 0.
        /// </summary>
        int playerCheckCount = 0;

        /// <summary>
        /// Both positions are world positions multiplied by 100, so distance and the height
        /// difference are in these scaled units.
        /// </summary>
        Vector2 monsterPosition;
        Vector2 playerPosition;
        /// <summary>
        /// Sign of the charge: 1 right, -1 left, 0 after a charge has ended; it multiplies
        /// chargeSpeedProperty to form Velocity.X.
        /// </summary>
        int direction = 0;
        // behavior states
        bool stunned = false;

        // the time the monster starts to charge
        float chargeStartTimeStamp = 0.0f;
        // Whether or not enough time has passed so that the monster can charge
        bool collectedStunStartTimestamp = false;
        /// <summary>
        /// Makes chargeStartTimeStamp be taken only on the first charging frame; it is cleared when
        /// a charge ends or a stun finishes.
        /// </summary>
        bool collectedChargeStartTimestamp = false;

        // set the start time to 0.0f
        float chargeStoppedTime = 0.0f;
        // the distance between the monster and the player

        float distance;

        // if charge on cooldown change the animation of the monster
        bool chargeIsOnCooldown { get; set; }

        /// <summary>
        /// When true, the cooldown gate re-aims the monster even while it still moves sideways; the
        /// gate clears the flag again.
        /// </summary>
        bool justCollided = false;

        /// <summary>
        /// Player Y minus monster Y in scaled units, so it is positive when the player has the
        /// larger world Y.
        /// </summary>
        float playerMonsterHeightDifference;

        /// <summary>
        /// Only forwards the system provider; the properties and the property bag are set up later
        /// by InitializeProperties and OnAdded.
        /// </summary>
        public CFightingMonster(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        /// <summary>
        /// Runs the base attach logic first, then InitializePropertyBag, which reads the
        /// CPropertyBag and CTransform components of this entity.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            // Initialize the property bags for our components.
            InitializePropertyBag();
        }
        #region Initializations
        /// <summary>
        /// Registers CurrentDirection through the base class's CreateProperty with a default of
        /// (-1, 0), so a new monster faces left, and resets collisionRegistered so Update
        /// subscribes to the collider again.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            CurrentDirectionMetadata = CreateProperty<Vector2>(PropertyNameCurrentDirection, "category", "description", true, String.Empty, new Vector2(-1, 0));
            CurrentDirectionProperty = GetProperty<Vector2>(CurrentDirectionMetadata, false);

            collisionRegistered = false;
        }

        /// <summary>
        /// Creates every tunable entry in the CPropertyBag once, guarded by propertyBagInitialized,
        /// and binds each one to a field; the scale and transform steps after the guard run on
        /// every call.
        /// </summary>
        public void InitializePropertyBag()
        {

            if (!propertyBagInitialized)
            {
                // All bag access below goes through this handle, so the entity must already carry
                // a CPropertyBag when this runs.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                #region PropBag_Idle

                // Each animation entry follows the same pattern: create it with a null default,
                // set its editor label, then fetch the typed Property into a field.
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagIdleRightAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagIdleRightAnimation] = "Idle Right     ";
                idleRightAnimProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagIdleRightAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagIdleLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagIdleLeftAnimation] = "Idle Left      ";
                idleLeftAnimProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagIdleLeftAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagChargeOnCoolDownAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagChargeOnCoolDownAnimation] = "Cooldown      ";
                chargeOnCoolDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagChargeOnCoolDownAnimation, false);
                #endregion

                #region PropBag_Properties

                // Numeric defaults: a wind-up of 1 second, 1 health point and 1 damage.
                propBag.Ref.CreateProperty<Single>(PropertyNameWindUpTime, "", "", true, false, false, 1F);
                propBag.Ref.CreateProperty<Int32>(PropertyNameMonsterHealth, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<Single>(PropertyNameMonsterDamage, "", "", true, false, false, 1F);
                #region PropBag_Animations

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameWindUpRightAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameWindUpLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                #endregion
                // The aggro radius defaults to 5 and the charge cooldown to 2.5 seconds.
                propBag.Ref.CreateProperty<Single>(PropertyNameMonsterAggroRadius, "", "", true, false, false, 5.0F);
                propBag.Ref.CreateProperty<Single>(PropertyBagChargeCooldown, "", "", true, false, false, 2.5F);

                // A null default means no loot; Update calls dropLoot only when this holds a
                // non-null Ref.
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.ContentTypes.PrefabWrapper>>(propertyNameLootProperty, "", "", true, false, false, null);


                #region PropBag_FriendlyNames
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTakeDamageAnimation] = "Take Damage     ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpLeftAnimation] = "Winding Up Left  ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameWindUpRightAnimation] = "Winding Up Right  ";

                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterAggroRadius] = "Aggro Distance";

                propBag.Ref.FriendlyNameMapping[PropertyBagChargeCooldown] = "Charge Cooldown";

                propBag.Ref.FriendlyNameMapping[PropertyNameWindUpTime] = "Wind Up Time      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterHealth] = "Health         ";
                propBag.Ref.FriendlyNameMapping[PropertyNameMonsterDamage] = "Damage       ";

                propBag.Ref.FriendlyNameMapping[PropertyBagNameDeathAnimation] = "Die         ";

                propBag.Ref.FriendlyNameMapping[propertyNameLootProperty] = "Loot to Drop";
                #endregion
                #region PropBag_ToolTip
                propBag.Ref.ToolTipMapping[PropertyNameMonsterAggroRadius] = "This is how many blocks away from the player the monster will be before it starts to get angry and dive at the player.";
                propBag.Ref.ToolTipMapping[PropertyNameWindUpTime] = "How long the monster winds up before charging.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterHealth] = "This is how many hit points the monster has.";
                propBag.Ref.ToolTipMapping[PropertyNameMonsterDamage] = "This is how much damage the monster will be ";
                propBag.Ref.ToolTipMapping[propertyNameLootProperty] = "When the monster dies they will drop whatever you put here.";
                propBag.Ref.ToolTipMapping[PropertyBagChargeCooldown] = "This is how long between charges a charge monster will charge.";
                #endregion
                // Fields bound here are read by Update every frame; health is also changed by
                // getHit and by the collision handler.
                windUpTime = propBag.Ref.GetProperty<Single>(PropertyNameWindUpTime, false);
                health = propBag.Ref.GetProperty<Int32>(PropertyNameMonsterHealth, false);
                damage = propBag.Ref.GetProperty<Single>(PropertyNameMonsterDamage, false);

                //Animation properties
                windUpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameWindUpLeftAnimation, false);
                windUpRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameWindUpRightAnimation, false);
                TakeDamageAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameTakeDamageAnimation, false);
                deathAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameDeathAnimation, false);


                aggroRadius = propBag.Ref.GetProperty<Single>(PropertyNameMonsterAggroRadius, false);

                chargeCooldown = propBag.Ref.GetProperty<float>(PropertyBagChargeCooldown, false);

                lootToDrop = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.ContentTypes.PrefabWrapper>>(propertyNameLootProperty, false);
                #endregion

                #region scale transform

                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty, "", "", true, false, false, 1f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                // Puts Scale in the physics category, while the other entries here set no
                // category.
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty, false);
                #endregion

                #region Sounds
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameTakeDamageSound, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameDeathSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameTakeDamageSound] = "Take Damage    ";
                propBag.Ref.FriendlyNameMapping[PropertyNameDeathSound] = "Death        ";
                takeDamageSound = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameTakeDamageSound, false);
                deathSound = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameDeathSound, false);

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameChargeSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameChargeSound] = "Charge    ";
                chargeSound = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameChargeSound, false);

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameWindUpSound, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameWindUpSound] = "Wind Up   ";
                windUpSound = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Audio.AudioClip>>(PropertyNameWindUpSound, false);
                #endregion

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameStunAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStunAnimation] = "Stun ";
                stunAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameStunAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameChargeRightAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameChargeRightAnimation] = "Charge Right";
                chargeRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameChargeRightAnimation, false);

                propBag.Ref.CreateProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameChargeLeftAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameChargeLeftAnimation] = "Charge Left  ";
                chargeLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(PropertyBagNameChargeLeftAnimation, false);

                // The stun duration and the charge duration both default to 1 second, and the
                // charge speed to 6.
                propBag.Ref.CreateProperty<float>(propertyNameStunDuration, "", "", true, false, false, 1F);
                propBag.Ref.FriendlyNameMapping[propertyNameStunDuration] = "Stun Duration  ";
                propBag.Ref.ToolTipMapping[propertyNameStunDuration] = "This is how long a monster will stay stunned after running into a wall in seconds.";
                stunDuration = propBag.Ref.GetProperty<float>(propertyNameStunDuration, false);


                propBag.Ref.CreateProperty<float>(PropertyNameChargeInterval, "", "", true, false, false, 1F);
                propBag.Ref.FriendlyNameMapping[PropertyNameChargeInterval] = "Charge Duration";
                propBag.Ref.ToolTipMapping[PropertyNameChargeInterval] = "This is how long the monster will charge for in seconds. ";
                chargeDurationProperty = propBag.Ref.GetProperty<float>(PropertyNameChargeInterval, false);


                propBag.Ref.CreateProperty<float>(PropertyNameChargeSpeed, "", "", true, false, false, 6f);
                propBag.Ref.FriendlyNameMapping[PropertyNameChargeSpeed] = "Charge Speed";
                propBag.Ref.ToolTipMapping[PropertyNameChargeSpeed] = "This is the speed that a charging monster will charge at.";
                chargeSpeedProperty = propBag.Ref.GetProperty<float>(PropertyNameChargeSpeed, false);
            }

            // Example: a scale of 0.05 is raised to 0.1 and gives SetScale(0.1, 0.1, 1), while Z
            // always stays 1.
            float size = scaleProperty.Value;
            if (size < 0.1f)
                size = 0.1f;
            transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;
            this.EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(size, size, 1));

            // The dying branch in Update later sets currentVelocityValue to 0.
            currentVelocityValue = velocity;
            // Set after the guarded block, so later calls skip all creation and only reapply the
            // scale.
            propertyBagInitialized = true;

        }

        #endregion

        /// <summary>
        /// Plays the take-damage clip, throws the monster back against its facing with an upward
        /// push of 5, flags takeDamage for Update and returns the health left. Example: health 3
        /// and damage 1 return 2, so a caller can test the result for &lt;= 0. Without a health
        /// property it returns 1 and changes nothing.
        /// </summary>
        public int getHit(int damage, float contactNormal)
        {
            if (health != null)
            {
                if (takeDamageSound != null &&
                    takeDamageSound.Value != null &&
                    takeDamageSound.Value.ReferenceIsValid)
                {
                    this.systemProvider.GetSystem<CaldaTra.Engine.Audio.IAudioManagerSystem>().PlayAudioClip(takeDamageSound.Value.Ref, false, false);
                }
                
                float knockUp = 5.0f;
             
                    // Replaces the whole velocity: facing right (X = 1) gives (-1, 5, 0), which
                    // also wipes out any charge speed.
                    Vector3 knockBackVector = new Vector3(CurrentDirection.X * -1, knockUp, 0.0f);
                    this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = knockBackVector;
               
                // Update starts the take-damage animation on later frames and clears this flag
                // once the current animation's length has passed.
                takeDamage = true;
              
               // The compound assignment writes the new value into the property and returns it.
               return health.Value -= damage;

            }
            return 1;
        }

        /// <summary>
        /// Returns the configured contact damage, or 0 if the property has not been bound yet.
        /// </summary>
        public float getDamage()
        {
            if (damage != null)
                return damage.Value;

            return 0;
        }

        /// <summary>
        /// Sections run in a fixed order, and later sections can overwrite velocity or the
        /// animation set by earlier ones in the same frame; the cooldown, stun, death and damage
        /// blocks all come after the charge block.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Milliseconds since the first update; the timestamps below are readings of this
            // counter, not of total game time.
            timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
           

            var animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // Subscribes once to the collider found by base type; if none is present yet, the
            // attempt repeats on the next frame.
            if (!collisionRegistered)//So we don't regester this event a bunch of times.
            {
                var ourCollider = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (ourCollider != null && ourCollider.ReferenceIsValid)
                {
                    var realCol = ((ourCollider.BaseRef) as IComponentCollider);

                    realCol.EntityCollisionEvent += new EventHandler<EntityCollisionEventArgs>(RealCol_EntityCollisionEvent);
                    collisionRegistered = true;
                }
            }
            // Binds the bag here if OnAdded left it unbound; returning early keeps the code below
            // from reading unbound properties.
            if (propBag == null)
            {
                this.InitializePropertyBag();
                if (propBag == null)
                    return;
            }

            // Cached once; the velocity changes in Update go through this handle, except the stun
            // knockback, which fetches the rigid body again.
            if (rigidBody == null)
                rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>();

            #region BasicAI

            // Find the player once
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                // The search is capped at 1000 attempts, so a scene without a player does not keep
                // searching on every frame.
                playerReferenceHandle = this.EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(IPlayerComponent));

                if (playerReferenceHandle != null)
                {
                    playerReferenceComponent = ((ComponentBase)playerReferenceHandle.BaseRef);
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }

                playerCheckCount++;
            }

            // we need to account for the player not being an actual game object so it doesn't crash
            if (playerReferenceHandle != null)
            {
                // If the player's component is gone, forget the handle and reset the counter so
                // the search resumes on the next frame.
                if (playerReferenceHandle.BaseRef != null)
                {
                    // Scaling by 100 puts the positions in the units expected by aggroRadius * 100
                    // and by the limits of 1000 and 100 below.
                    playerPosition = new Vector2(playerReferenceTransform.Position.X * 100, playerReferenceTransform.Position.Y * 100);
                }
                else
                {
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }

                // monsterPosition, distance and the height difference are only refreshed while a
                // player handle is held; otherwise the last values stay, and before the first find
                // they are 0.
                monsterPosition = new Vector2(transform.Position.X * 100, transform.Position.Y * 100);
                Vector2 distanceVect = new Vector2(monsterPosition.X - playerPosition.X, monsterPosition.Y - playerPosition.Y);

                // the distance from the monster to the player
                distance = (float)Math.Sqrt(distanceVect.X * distanceVect.X + distanceVect.Y * distanceVect.Y);

                // the height difference between the player and the monster
                playerMonsterHeightDifference = playerReferenceTransform.Position.Y * 100 - transform.Position.Y * 100;
            }

            // if the monster is close enough to the player start to home in on them...
            // as well as the player is more of less on the level as the monster (temporary fix)


            if (distance < 1000)
            {
                // Activation needs the player within aggroRadius * 100 and less than 100 scaled
                // units higher; only the upper side is tested, so any negative difference passes.
                // Example: aggro radius 5, distance 450 and difference 30 activate; distance 600
                // deactivates. Beyond 1000 units neither branch runs and activated keeps its last
                // value.
                if (playerMonsterHeightDifference < 100 && distance < aggroRadius.Value * 100)
                {
                    activated = true;
                }
                else
                {
                    activated = false;
                }
            }

            if (activated)
            {
                // A new wind-up begins only from an idle charge cycle: not winding up, not ready,
                // not charging and not cooling down.
                if (!isWindingUp && !chargeReady && !charging && !chargeIsOnCooldown)
                {
                    isWindingUp = true;
                    if (windUpSound != null &&
                        windUpSound.Value != null &&
                        windUpSound.Value.ReferenceIsValid)
                    {
                        this.systemProvider.GetSystem<CaldaTra.Engine.Audio.IAudioManagerSystem>().PlayAudioClip(windUpSound.Value.Ref, false, false);
                    }
                }
                   
              
            }
            else if (!activated && !takeDamage && !dying && !isWindingUp && !chargeIsOnCooldown)
            {
                //setting the NPCs idle animation based on the -x or +x value of the current direction
                if (CurrentDirection.X == -1)
                {
                    // The exact comparison works because this class only assigns (1, 0) or (-1,
                    // 0); any other X shows no idle animation.
                    if (idleLeftAnimProperty != null && idleLeftAnimProperty.Value != null && idleLeftAnimProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(idleLeftAnimProperty.Value.Ref, false, true, false, false);

                    }
                }
                else if (CurrentDirection.X == 1)
                {
                    if (idleRightAnimProperty != null && idleRightAnimProperty.Value != null && idleRightAnimProperty.Value.Ref != null)
                    {
                        animator.StartAnimation(idleRightAnimProperty.Value.Ref, false, true, false, false);
                    }
                }
            }

            // Start the wind up timer.
            if (isWindingUp && !chargeReady && !charging)
            {
                // startWindUpTimer stays true until the wind-up completes, so the timer keeps
                // running even on frames where activation drops.
                startWindUpTimer = true;
                // The damage reaction takes priority, so the wind-up animation is not restarted
                // while takeDamage is set.
                if (!takeDamage)
                {
                    if (CurrentDirection.X == -1)
                    {

                        if (windUpLeftAnimationProperty != null && windUpLeftAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(windUpLeftAnimationProperty.Value.Ref, false, true, false, false);
                        }

                    }
                    else if (CurrentDirection.X == 1)
                    {
                        if (windUpRightAnimationProperty != null && windUpRightAnimationProperty.Value != null)
                        {
                            animator.StartAnimation(windUpRightAnimationProperty.Value.Ref, false, true, false, false);
                        }
                    }

                }
            }




            if (startWindUpTimer)
            {
                windUpPassedTime += (float)time.ElapsedGameTime.TotalMilliseconds;
            }

            // Example: a wind-up time of 1 gives a 1000 ms threshold, about 60 frames at 60 fps;
            // then chargeReady is set and the wind-up counters reset.
            if (windUpPassedTime > windUpTime.Value * 1000)
            {
                chargeReady = true;
                isWindingUp = false;
                windUpPassedTime = 0.0f;
                startWindUpTimer = false;
            }

            // if the monster is not already charging and has not been stunned but has waited long enough then execute charging behavior
            if (!charging && !stunned && chargeReady)
            {
                // A stun blocks a new charge; charging starts no movement until the cooldown gate
                // below also opens.
                charging = true;
            }

            // Cooldown gate: nothing in this block runs until chargeCooldown seconds have passed
            // since chargeStoppedTime. Example: a cooldown of 2.5 and a charge that ended at 8000
            // ms keep the gate shut until timePassed exceeds 10500. As chargeStoppedTime starts at
            // 0, the first charge also waits 2500 ms after the first update.
            if (timePassed > chargeStoppedTime + (chargeCooldown.Value * 1000))
            {
                // The monster turns toward the player only while its horizontal speed is exactly 0
                // (or justCollided is set), so the direction stays fixed during a charge; when
                // both X positions are equal it faces left.
                if (rigidBody.Ref.Velocity.X == 0 || justCollided)
                {
                    justCollided = false;
                    chargeIsOnCooldown = false;
                    if (monsterPosition.X < playerPosition.X)
                    {
                        CurrentDirection = new Vector2(1, 0);
                        direction = 1;
                    }
                    else
                    {
                        CurrentDirection = new Vector2(-1, 0);
                        direction = -1;
                    }
                }
                if (charging && !dying)
                {
                    // collect the time at which charging began
                    if (!collectedChargeStartTimestamp)
                    {
                        // Taken once per charge so the duration check below measures from the
                        // first charging frame.
                        chargeStartTimeStamp = timePassed;
                        collectedChargeStartTimestamp = true;
                        if (chargeSound != null &&
                            chargeSound.Value != null &&
                            chargeSound.Value.ReferenceIsValid)
                        {
                            this.systemProvider.GetSystem<CaldaTra.Engine.Audio.IAudioManagerSystem>().PlayAudioClip(chargeSound.Value.Ref, false, false);
                        }
                    }
                    // if we are still charging but the monster has charged past the amount of time required then stop charging and begin to wander
                    if (timePassed > chargeStartTimeStamp + chargeDurationProperty.Value * 1000)
                    {
                        // Ending a charge turns the cooldown on, clears the start-timestamp flag
                        // and records chargeStoppedTime for the gate above.
                        charging = false;
                        chargeIsOnCooldown = true;
                        collectedChargeStartTimestamp = false;
                        chargeStoppedTime = timePassed; //entering wander so we want to collect the time at which we stopped charging
                        // With direction 0 the next line sets Velocity.X to 0; during a charge it
                        // is direction times the charge speed, for example -1 × 6 = -6, while Y
                        // and Z are kept.
                        direction = 0;
                    }
                    // charge if player is within reasonable distance
                    rigidBody.Ref.Velocity = new Vector3(direction * chargeSpeedProperty.Value, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z);

                    if (!takeDamage)
                    {
                        if (CurrentDirection.X == -1)
                        {
                            if (chargeLeftAnimationProperty != null && chargeLeftAnimationProperty.Value != null && chargeLeftAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(chargeLeftAnimationProperty.Value.Ref, false, true, false, false);
                        }
                        else if (CurrentDirection.X == 1)
                        {

                            if (chargeRightAnimationProperty != null && chargeRightAnimationProperty.Value != null && chargeRightAnimationProperty.Value.Ref != null)
                                animator.StartAnimation(chargeRightAnimationProperty.Value.Ref, false, true, false, false);
                        }
                    }
                }
            }

            // While cooling down, horizontal speed is divided by 1.1 on every frame (6 becomes
            // about 5.45, then 4.96), and chargeReady is cleared so no charge starts until the
            // cycle begins again.
            if (chargeIsOnCooldown)
            {
                rigidBody.Ref.Velocity = new Vector3(rigidBody.Ref.Velocity.X / 1.1f, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z);
                if (chargeOnCoolDownAnimationProperty != null && chargeOnCoolDownAnimationProperty.Value != null)
                {
                    animator.StartAnimation(chargeOnCoolDownAnimationProperty.Value.Ref, false, true, false, false);
                }
                chargeReady = false;
            }

            //Stunned behavior, entered when the monster runs into a wall while charging.


            if (stunned)
            {
                // collect the start time
                if (!collectedStunStartTimestamp)
                {
                    // Taken once per stun; the 500 ms zeroing of X below and the stun exit both
                    // measure from this timestamp.
                    stunStartTimeStamp = timePassed;
                    collectedStunStartTimestamp = true;
                }
                // The knockback is applied once per stun as (-CurrentDirection.X, 5, 0), for
                // example (1, 5, 0) after a wall hit while charging left; from 500 ms into the
                // stun, Velocity.X is set to 0 on every frame.
                if (!hasKnockedBack)
                {
                    float knockUp = 5.0f;

                    Vector3 knockBackVector = new Vector3(CurrentDirection.X * -1, knockUp, 0.0f);
                    this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = knockBackVector;
                    hasKnockedBack = true;
                }

                // once the monster has been stunned for a period of time...
                if (timePassed > stunStartTimeStamp + 500) // 500 for half second delay
                {
                    // stop the monster so that it bounces when it collides with a wall
                    rigidBody.Ref.Velocity = new Vector3(0, rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z);
                }
                if (stunAnimationProperty != null && stunAnimationProperty.Value != null && stunAnimationProperty.Value.Ref != null)
                    animator.StartAnimation(stunAnimationProperty.Value.Ref, false, true, false, false);

                // Set on every stunned frame so the charge block cannot resume movement during the
                // stun.
                charging = false;
                chargeIsOnCooldown = true;

                // Leaves the stun after stunDuration seconds, for example 1000 ms after
                // stunStartTimeStamp for a duration of 1; setting chargeStoppedTime makes the full
                // cooldown count from this moment.
                if (timePassed > stunStartTimeStamp + stunDuration.Value * 1000)
                {
                    stunned = false;
                    charging = false;
                    chargeReady = false;
                    collectedChargeStartTimestamp = false;
                    collectedStunStartTimestamp = false;
                    chargeIsOnCooldown = true;
                    windUpPassedTime = 0.0f;
                    chargeStoppedTime = timePassed;
                    hasKnockedBack = false;
                }
            }
            #endregion


            //if our health is less than equal 0 start a death animation.
            if (health.Value <= 0)
            {
                // Zero health from getHit or from the spike collision ends up here; this class
                // never clears dying afterwards.
                dying = true;
            }

            if (dying)

            {

                // Cleared on every dying frame.
                currentVelocityValue = 0;
               



               
                // Started on each dying frame with the same arguments as the take-damage
                // animation, not with those of the idle, charge and stun animations.
                if (deathAnimationProperty != null && deathAnimationProperty.Value != null && deathAnimationProperty.Value.Ref != null)
                {
                       
                    animator.StartAnimation(deathAnimationProperty.Value.Ref, false, false, true, false);

                }

                // The death timer advances every frame while dying, whether or not a death
                // animation is assigned.
                dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;

                if (deathSound != null &&
                   deathSound.Value != null &&
                   deathSound.Value.ReferenceIsValid && 
                   !deathSoundStarted)
                {
                    // Setting the flag before playing means later dying frames skip the clip.
                    deathSoundStarted = true;
                    this.systemProvider.GetSystem<CaldaTra.Engine.Audio.IAudioManagerSystem>().PlayAudioClip(deathSound.Value.Ref, false, false);
                }

                // Removal waits for the length of whatever animation the animator reports as
                // current, in milliseconds; a MaxDuration of 0.8 gives 800 ms of dying. dead keeps
                // the removal from running twice.
                if (dyingtimepassed > animator.CurrentAnimation.Ref.MaxDuration * 1000 && !dead)
                {
                    // Loot is spawned before the entity leaves the scene; dropLoot reads this
                    // entity's position.
                    if (lootToDrop != null && lootToDrop.Value != null && lootToDrop.Value.Ref != null)
                    {
                        this.dropLoot();
                    }

                    
                    dead = true;

                    // dead monsters can be safely removed from the game world
                    this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                    // After leaving its scene, the entity's component is also force-unloaded from
                    // the asset cache.
                    this.systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    

                    
                }

            }
            // Skipped once dying, so the take-damage animation cannot replace the death animation,
            // which was started earlier in the frame.
            if ((takeDamage) && !(dying))
            {
              
                takeDamageTime += (float)time.ElapsedGameTime.TotalMilliseconds;
                if (TakeDamageAnimationProperty != null && TakeDamageAnimationProperty.Value != null && TakeDamageAnimationProperty.Value.Ref != null)
                {
                    animator.StartAnimation(TakeDamageAnimationProperty.Value.Ref, false, false, true, false);

                }
                // Uses the current animation's MaxDuration, so without a take-damage animation the
                // flag clears after the length of whatever animation was playing.
                if (takeDamageTime > animator.CurrentAnimation.Ref.MaxDuration * 1000)
                {
                    takeDamage = false;
                    takeDamageTime = 0;
                }
            }

            // Damping outside charge and stun: TimeSpan.Seconds is the whole-second part of the
            // frame time, so for frames shorter than one second the divisor is 1 and Velocity.X
            // stays as it is; a 1.5 s frame would halve it.
            if (rigidBody != null && rigidBody.ReferenceIsValid && !charging && !stunned && Math.Abs(rigidBody.Ref.Velocity.X) > 0)
            {
                rigidBody.Ref.Velocity = new Vector3(rigidBody.Ref.Velocity.X / (1 + time.ElapsedGameTime.Seconds), rigidBody.Ref.Velocity.Y, rigidBody.Ref.Velocity.Z);
            }


        }

        /// <summary>
        /// Raised by the collider that Update subscribes to. Touching a spike kills the monster at
        /// once; a rectangle collider whose contact normal X opposes the facing stuns it, but only
        /// during a charge.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {

        

            var isSpike = e.CollidedEntity.GetComponent<CSpike>();

            if (isSpike != null && isSpike.ReferenceIsValid)
            {
                // Setting health to 0 also makes Update's health check set dying, so both paths
                // agree.
                health.Value = 0;
                this.dying = true;
           }

            var isRectangle = e.CollidedEntity.GetComponent<CRectangleCollider>();

            // Example: charging left with CurrentDirection (-1, 0), a wall contact normal with X =
            // 1 matches and sets stunned; a floor contact with normal X = 0 does not.
            if (isRectangle != null && isRectangle.ReferenceIsValid)
            {
                //when the monster runs into a wall while charging enter the stun behavior and knock it back
               if (e.ContactInformation.ContactNormal.X == -CurrentDirection.X)
                {
                    if (charging)
                    {
                        stunned = true;

                    }
                }

            }

        }

        /// <summary>
        /// Starts the death sequence without touching health; Update then plays the death
        /// animation, drops the loot and removes the entity.
        /// </summary>
        public void startDeathAnimation()
        {
            this.dying = true;
           
        }

        /// <summary>
        /// Instantiates the loot prefab through the asset cache, resolves the resulting entity
        /// handle, places it at this monster's X and Y with Z 0, and adds it to the same scene;
        /// Update checks Value and Ref before calling this.
        /// </summary>
        private void dropLoot()
        {
            if (lootToDrop != null)
            {
                var newPrefabHandle = lootToDrop.Value;

                var newLootInstance = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(newPrefabHandle.Ref);

                var newItemHandle = (ObjectHandle<EntityBase>)newLootInstance.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(newLootInstance.WrappedObject.BaseRef);

                newItemHandle.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X, this.EntityHandle.Ref.Transform.Ref.Position.Y, 0);

                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(newItemHandle);

             

               

            }
        }
    }

}

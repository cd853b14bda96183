/*
 * Drives a player character in a top-down sprite game from joystick and keyboard input, and reacts
 * to what it collides with. When the component is added, it registers its tunable speeds, health,
 * sounds and directional animations in the entity's property bag and keeps Property objects so
 * later reads see current values. Each frame, once LevelStart has run, Update sets the rigid body
 * velocity, picks walk, dodge, attack or idle animations, fires projectiles on a cooldown, applies
 * knockback and runs death, respawn or game over. The collision handler, which Update subscribes
 * lazily, only changes shared state such as health, the current NPC, the knockback direction, the
 * checkpoint and the pickup counts, and Update acts on that state on later frames.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CaldaTra;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Player controller component. LevelStart and LevelEnd are its game-state message handlers,
    /// and they switch the whole body of Update on and off.
    /// </summary>
    public class CRPGPlayer_SpriteBased : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Keys under which InitializePropertyBag creates each tunable value and later looks it up.
        /// CreateProperty and GetProperty must use the same string, and both calls go through these
        /// constants.
        /// </summary>
        public const string PropertyBagNameMoveSpeed = "SPRPGMoveSpeed";
        public const string PropertyBagNameMoveUpAnimation = "SPRPGMoveUpAnimation";
        public const string PropertyBagNameMoveDownAnimation = "SPRPGMoveDownAnimation";
        public const string PropertyBagNameMoveLeftAnimation = "SPRPGMoveLeftAnimation";
        public const string PropertyBagNameMoveRightAnimation = "SPRPGMoveRightAnimation";
        public const string PropertyBagNameIdleAnimation = "SPRPGIdleAnimation";
        public const string PropertyBagNamePlayerHealth = "SPRPGHealth";
        public const string PropertyBageNamePlayerAttackDamage = "CSPRPGAttackDamage";
        public const string PropertyBagNamePlayerMeleeAttackAnimation = "CSPRPGMeleeAttackAnimation";
        public const string PropertyBagNamePlayerMeleeAttackLeftAnimation = "CSPRPGMeleeAttackLeftAnimation";
        public const string PropertyBagNamePlayerMeleeAttackTopAnimation = "CSPRPGMeleeAttackTopAnimation";
        public const string PropertyBagNamePlayerMeleeAttackDownAnimation = "CSPRPGMeleeAttackDownAnimation";
        public const string PropertyBagNameDeathAnimation = "CSRPGPlayer DeathAnimation";
        public const string PropertyBagNamePlayerMeleeAttackSpeed = "CSPRPGAttackSpeed";
        public const string PorpertyBagNameProjectileObject = "CSPRPGProjectTileObjectProperty";
        public const string PropertyBagNamePlayerDodgeUpAnimation = "CRPGPlayer_SpiteBasedDodgeUPAnimation";
        public const string PropertyBagNamePlayerDodgeDownAnimation = "CRPGPlayer_SpiteBasedDodgeDownAnimation";
        public const string PropertyBagNamePlayerDodgeLeftAnimation = "CRPGPlayer_SpiteBasedDodgeLeftAnimation";
        public const string PropertyBagNamePlayerDodgeRightAnimation = "CRPGPlayer_SpiteBasedDodgeRightAnimation";
        /// <summary>
        /// Key for the dodge sound. It is registered, given a friendly name and read in the same
        /// way as the public keys.
        /// </summary>
        private const string PropertyNameDodgeSound = "CRPGPlayer_SpriteBasedDodgeSoundProperty";
        public const string PropertyNameLocationMarkerAnimation = "CRPGPlayer_SpiteBasedLocationMarker";
        /// <summary>
        /// Cached Property objects for the marker, the dodge sound, and the dodge and death
        /// animations. Code reads Value at the moment of use, so edits made to the bag after
        /// initialization take effect.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> locationMarkerAnimationProperty;
        private Property<ObjectHandle<AudioClip>> dodgeSound;
        private Property<ObjectHandle<SpriteAnimation>> dodgeUpAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> dodgeDownAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> dodgeLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> dodgeRightAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> deathAnimationProperty;
        public const string PropertyBagNameGravityProperty = "CSPRPGMassProperty";
        /// <summary>
        /// Acceleration and deceleration keys. InitializePropertyBag gives them defaults of 5 and
        /// 10 and files both under the physics category.
        /// </summary>
        public const string PropertyBagNameAccelProperty = "CSPRPGAccelProperty";
        public const string PropertyBagNameDeccelProperty = "CSPRPGDeccelProperty";
        
        private int inventory_keys = 0;
        ObjectHandle<C2DFollowingCamera> followingCamera;
        private float movingDirection = 1;
        /// <summary>
        /// Unit vector for the way the player faces. Update sets it to one of (1,0), (-1,0), (0,1)
        /// or (0,-1). It chooses the attack animation by exact equality and offsets spawned
        /// projectiles and melee boxes. It starts facing right.
        /// </summary>
        private Vector2 facingDirection = new Vector2(1f, 0);
        /// <summary>
        /// Counts of held keys and quest objects, keyed by the serialized asset id of each pickup's
        /// parent prefab. The whole dictionary goes to a door's OpenWithKey.
        /// </summary>
        public Dictionary<ulong, int> ObjectsHeld = new Dictionary<ulong, int>();
        /// <summary>
        /// NPC entity the player last collided with. Update uses it to fill and show the NPC panel
        /// until the player moves away.
        /// </summary>
        private EntityBase CurrentNPC = null;
        // ------------------------------
        // Gameplay Data

        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Top speed. currentVelocity ramps up to this value, a finished dodge restores it,
        /// knockback recovery scales by it and speed upgrades add to it.
        /// </summary>
        private Property<float> moveSpeedProperty;
        /// <summary>
        /// Set once health drops below 1. It blocks directional animation, attacks, knockback and
        /// idle, and it is cleared only by a checkpoint respawn.
        /// </summary>
        public bool dying = false;
        /// <summary>
        /// Milliseconds spent in the death animation. It is compared with the animation's length
        /// before a respawn or game over, and reset on respawn.
        /// </summary>
        private double dyingtimepassed = 0;
        /// <summary>
        /// Value of timePassed, in milliseconds, after which the next shot is allowed. Reaching it
        /// also clears the attack animation flags.
        /// </summary>
        private float nextFire;
        /// <summary>
        /// Seconds between shots. Update multiplies it by 1000 to move nextFire forward.
        /// </summary>
        private Property<float> attackSpeedProperty;
        /// <summary>
        /// Milliseconds of game time added up only while gameRunning is true, so the fire cooldown
        /// pauses between levels.
        /// </summary>
        float timePassed = 0;
        /// <summary>
        /// Prefab for the projectile. Pressing attack shoots only when this is set.
        /// </summary>
        private Property<ObjectHandle<PrefabWrapper>> projectileObject;
        private Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveUpAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveDownAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveLeftAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> moveRightAnimationProperty;
        /// <summary>
        /// Four directional attack animations. Update plays one of them only when attackLeft is
        /// assigned, then picks the one that matches facingDirection.
        /// </summary>
        private Property<ObjectHandle<SpriteAnimation>> attackRight;
        private Property<ObjectHandle<SpriteAnimation>> attackLeft;
        private Property<ObjectHandle<SpriteAnimation>> attackUp;
        private Property<ObjectHandle<SpriteAnimation>> attackDown;
        /// <summary>
        /// Damage for built melee attacks, returned by getDamage.
        /// </summary>
        private Property<float> meleeAttackDamage;
        private const string PropertyNameMeleeSoundProperty = "CSPRPGPlayerMeleeSound";
        private Property<ObjectHandle<AudioClip>> meleeSound;
        /// <summary>
        /// Acceleration in speed units per second, added to currentVelocity while either movement
        /// axis is non-zero.
        /// </summary>
        private Property<float> accelProperty;
        private Property<float> decelProperty;

        /// <summary>
        /// True between LevelStart and LevelEnd. While it is false, Update does nothing beyond the
        /// base call.
        /// </summary>
        public bool gameRunning { get; private set; }

        // ------------------------------

        float screenWidth;
        float screenHeight;
        /// <summary>
        /// Set by a collision with a living CTopDownMonster. Update then drives knockback for 200
        /// ms.
        /// </summary>
        Boolean startKnockback = false;
        double knockbackTimePassed;
        /// <summary>
        /// Milliseconds since the last movement or attack input. After 5000 ms the idle animation
        /// is started.
        /// </summary>
        double inputTimePassed;
        /// <summary>
        /// Contact normal taken from the monster collision. Knockback pushes along it and recovery
        /// moves against it.
        /// </summary>
        Vector3 collisionDirectionForKnockback;
        /// <summary>
        /// Last living CTopDownMonster the player touched. Its getKnockback strength scales the
        /// knockback velocity.
        /// </summary>
        ObjectHandle<CTopDownMonster> monster;
        /// <summary>
        /// Current health. It is lowered by monsters, projectiles and getHit, raised by health
        /// upgrades, and the player dies once it is below 1.
        /// </summary>
        public Property<float> playerHealth;
        /// <summary>
        /// UI model that shows health, money, keys, quest counts and the NPC panel. Update returns
        /// early until one is found.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }
        /// <summary>
        /// Added to the "Missile Damage" property of each projectile the player spawns. Damage
        /// upgrades increase it.
        /// </summary>
        private float bulletDamageBoost;
        /// <summary>
        /// Total quest objects picked up across every prefab. It is compared with the current quest
        /// NPC's required number.
        /// </summary>
        public int questItemCount;
        /// <summary>
        /// Last NPC text read by getCurrentNPCText.
        /// </summary>
        private string NPCText = "No text";
        /// <summary>
        /// Last quest NPC touched. Quest object pickups check completion against it.
        /// </summary>
        private EntityBase CurrentQuestNPC = null;
        /// <summary>
        /// Becomes true once the collision handler is attached, so the handler is subscribed only
        /// once.
        /// </summary>
        private bool collisionConfigured = false;
        /// <summary>
        /// Player position scaled by 100, the same scale getPosition uses.
        /// </summary>
        Vector2 playerPosition;
        Vector3 touchPosition;

        /// <summary>
        /// Current movement speed. It ramps from 0 toward moveSpeedProperty while there is input
        /// and drops straight to 0 without it.
        /// </summary>
        float currentVelocity;
        /// <summary>
        /// Guards the one-time creation of properties in InitializePropertyBag. Repeat calls only
        /// refresh the transform and the idle animation.
        /// </summary>
        private bool propertyBagInitialized = false;
        /// <summary>
        /// True while the player is in contact with CurrentNPC. Update clears it once the two are
        /// more than 100 scaled units apart.
        /// </summary>
        public bool touchingNPC = false;
        private bool inputting;
        /// <summary>
        /// Set when a projectile or melee attack is spawned. While it is set, Update plays the
        /// directional attack animation.
        /// </summary>
        private bool attacking = false;
        /// <summary>
        /// True while an attack animation has priority over the walk animations. It is cleared
        /// together with attacking once the fire cooldown passes.
        /// </summary>
        private bool attackAnimating = false;
        private float attackAnimationTimePassed = 0;

        /// <summary>
        /// Transform of this entity, fetched in InitializePropertyBag. getPosition uses it, as do
        /// respawn and the pickup removal.
        /// </summary>
        ObjectHandle<CTransform> transform;
        /// <summary>
        /// Parent tile map layer, cached on the first running frame. It requires a CTileMapTile on
        /// this entity.
        /// </summary>
        ObjectHandle<CTileMapLayer> layerReference;
        /// <summary>
        /// Melee attack entity. Update removes it from the scene after it has lived more than 500
        /// ms.
        /// </summary>
        ObjectHandle<CMeleeAttack> currentMelee;
        /// <summary>
        /// Every distinct collectable prefab touched, keyed by asset id. It is handed to GameOver
        /// along with the counts in collectablesCollected.
        /// </summary>
        Dictionary<ulong, ObjectHandle<CCollectable>> allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
        Dictionary<ulong, int> collectablesCollected = new Dictionary<ulong, int>();
        /// <summary>
        /// Checkpoint touched most recently. When it is set, death can respawn the player and
        /// spikes set health to 0 instead of ending the game.
        /// </summary>
        CCheckPoint CurrentCheckPoint = null;
        /// <summary>
        /// Health captured on the first running frame. A checkpoint respawn restores health to this
        /// value, so health upgrades do not change it.
        /// </summary>
        float playerStartingHealth;
       

        /// <summary>
        /// Caches the screen size from the engine. The two dictionaries are created here again,
        /// replacing the instances from their field initializers.
        /// </summary>
        public CRPGPlayer_SpriteBased(ISystemProvider systemProvider) : base(systemProvider)
        {
            allCollectables = new Dictionary<ulong, ObjectHandle<CCollectable>>();
            collectablesCollected = new Dictionary<ulong, int>();
            this.screenWidth = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth;
            this.screenHeight = systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight;
        }

        /// <summary>
        /// Base registration runs first, so EntityHandle is available to InitializePropertyBag.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            this.InitializePropertyBag();
        }
        bool keyboardReleased;
        private Vector2 targetPosition;
        /// <summary>
        /// Marker entity that moveLocationSpawner repositions. It must already exist, as built by
        /// spawnLocationMarker.
        /// </summary>
        private EntityBase locationMarker;
        /// <summary>
        /// Aim direction for this frame: the right stick if it is moved, otherwise the left stick,
        /// normalized.
        /// </summary>
        private Vector2 direction;
        /// <summary>
        /// True from a dodge press until the dodge timer passes the length of the current
        /// animation.
        /// </summary>
        private bool dodging;
        private double dodgeTimePassed;
        private bool buttonPush;
        /// <summary>
        /// Makes the NPC panel get filled and shown once per contact, not on every frame of
        /// contact.
        /// </summary>
        private bool setUpNPCinteration;
        /// <summary>
        /// Creates every property with its default and friendly name, then caches the Property
        /// objects. The block runs only the first time. Later calls still refresh the transform and
        /// restart the idle animation. Defaults are 1 for speed, health, attack speed and damage, 5
        /// for acceleration and 10 for deceleration.
        /// </summary>
        private void InitializePropertyBag()
        {
            if(!this.propertyBagInitialized)
            {
                // The property bag must already be on the entity. Every call below dereferences
                // it.
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                // The last argument is the default value the property starts with.
                this.propBag.Ref.CreateProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNameMoveSpeed, "", "", true, false, false, 1f);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameMoveUpAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameMoveDownAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameMoveLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameMoveRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerHealth, "", "", true, false, false, 1f);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackTopAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackDownAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeUpAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeDownAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeLeftAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeRightAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameDeathAnimation, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackSpeed, "", "", true, false, false, 1f);
                this.propBag.Ref.CreateProperty<float>(CRPGPlayer_SpriteBased.PropertyBageNamePlayerAttackDamage, "", "", true, false, false, 1f);
                this.propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(CRPGPlayer_SpriteBased.PorpertyBagNameProjectileObject, "", "", true, false, false, null);
                this.propBag.Ref.CreateProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNameAccelProperty, "", "", true, false, false, 5f);
                this.propBag.Ref.CreateProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNameDeccelProperty, "", "", true, false, false, 10f);
                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(CRPGPlayer_SpriteBased.PropertyNameDodgeSound, "", "", true, false, false, null);

                // Handles for the dodge animations. They are fetched again further down with the
                // same keys.
                this.dodgeUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeUpAnimation, false);
                this.dodgeDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeDownAnimation, false);
                this.dodgeLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeLeftAnimation, false);
                this.dodgeRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeRightAnimation, false);

                // Display names for the editor. The keys stay the identifiers.
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameMoveSpeed] = "Move Speed     ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameMoveUpAnimation] = "Move Up          ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameMoveDownAnimation] = "Move Down      ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameMoveLeftAnimation] = "Move Left       ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameMoveRightAnimation] = "Move Right   ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameIdleAnimation] = "Idle        ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerHealth] = "Health      ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBageNamePlayerAttackDamage] = "Attack Damage  ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackSpeed] = "Attack Speed  ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameDeathAnimation] = "Die         ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyNameDodgeSound] = "Dodge  ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeUpAnimation] = "Dodge Up";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeDownAnimation] = "Dodge Down";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeLeftAnimation] = "Dodge Left";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerDodgeRightAnimation] = "Dodge Right";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackAnimation] = "Attack Right";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackLeftAnimation] = "Attack Left";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackTopAnimation] = "Attack Up";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNamePlayerMeleeAttackDownAnimation] = "Attack Down";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PorpertyBagNameProjectileObject] = "Projectile       ";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameAccelProperty] = "Acceleration";
                this.propBag.Ref.FriendlyNameMapping[CRPGPlayer_SpriteBased.PropertyBagNameDeccelProperty] = "Deceleration";

                // Only acceleration and deceleration get a category: the physics one.
                this.propBag.Ref.PropertyCategory[CRPGPlayer_SpriteBased.PropertyBagNameAccelProperty] = "CPropBagCategory_physics";
                this.propBag.Ref.PropertyCategory[CRPGPlayer_SpriteBased.PropertyBagNameDeccelProperty] = "CPropBagCategory_physics";

                // Keeps the Property objects rather than their values, so every later read goes
                // through the bag.
                this.moveSpeedProperty = this.propBag.Ref.GetProperty<float>(PropertyBagNameMoveSpeed, false);
                this.attackSpeedProperty = this.propBag.Ref.GetProperty<float>(PropertyBagNamePlayerMeleeAttackSpeed, false);
                this.meleeAttackDamage = this.propBag.Ref.GetProperty<float>(PropertyBageNamePlayerAttackDamage, false);
                this.moveUpAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveUpAnimation, false);
                this.moveDownAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveDownAnimation, false);
                this.moveLeftAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveLeftAnimation, false);
                this.moveRightAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameMoveRightAnimation, false);
                this.idleAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameIdleAnimation, false);
                this.attackRight = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackAnimation, false);
                this.attackLeft = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackLeftAnimation, false);
                this.attackUp = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackTopAnimation, false);
                this.attackDown = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerMeleeAttackDownAnimation, false);
                this.deathAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CRPGPlayer_SpriteBased.PropertyBagNameDeathAnimation, false);
                dodgeUpAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerDodgeUpAnimation, false);
                dodgeDownAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerDodgeDownAnimation, false);
                dodgeLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerDodgeLeftAnimation, false);
                dodgeRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePlayerDodgeRightAnimation, false);
                dodgeSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameDodgeSound, false);
                this.projectileObject = this.propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(CRPGPlayer_SpriteBased.PorpertyBagNameProjectileObject, false);
                this.playerHealth = this.propBag.Ref.GetProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNamePlayerHealth, false);
                this.accelProperty = this.propBag.Ref.GetProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNameAccelProperty, false);
                this.decelProperty = this.propBag.Ref.GetProperty<float>(CRPGPlayer_SpriteBased.PropertyBagNameDeccelProperty, false);

                // The melee sound and the location marker are registered here, separately, with
                // the same create, name and look-up steps.
                this.propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameMeleeSoundProperty, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameMeleeSoundProperty] = "Melee Attack  ";
                this.meleeSound = this.propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameMeleeSoundProperty, false);

                this.propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameLocationMarkerAnimation, "", "", true, false, false, null);
                this.propBag.Ref.FriendlyNameMapping[PropertyNameLocationMarkerAnimation] = "Location Marker";
                this.locationMarkerAnimationProperty = this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameLocationMarkerAnimation, false);
            }
            
            
            // Set outside the block, so after the first call the block is skipped on every later
            // call.
            this.propertyBagInitialized = true;
            
            // This part runs on every call and expects the entity to have a CSpriteAnimator and a
            // CTransform.
            var SpriteAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            this.transform = this.EntityHandle.Ref.GetComponent<CTransform>();

            // The idle animation is started only when a handle is set and still points at a valid
            // asset.
            if (SpriteAnimator != null && this.idleAnimationProperty.Value != null && this.idleAnimationProperty.Value.ReferenceIsValid)
            {
                // Takes the animation as a handle from the asset cache, then starts it as the
                // default.
                SpriteAnimator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(this.idleAnimationProperty.Value.Ref);
                SpriteAnimator.StartAnimation(SpriteAnimator.DefaultAnimation.Ref, false, true, false);
            }
        }

        /// <summary>
        /// One frame of player logic, in order: lazy setup, the NPC panel, movement and facing,
        /// attack animation, buttons, idle, melee cleanup, knockback, then death. Later steps
        /// overwrite the velocity set by earlier ones, so knockback wins over joystick movement.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if(gameRunning)
            {
                // Game time is added up in milliseconds, matching nextFire.
                this.timePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                // The collider may not be there on the first frames, so subscription is tried each
                // frame until a collider is found.
                if (!this.collisionConfigured)
                {
                    var cols = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider;
                    if (cols != null)
                    {
                        cols.EntityCollisionEvent += Col_EntityCollisionEvent;
                        this.collisionConfigured = true;
                    }
                    cb.LogCritical("I BE PLAYER {0}", this.EntityHandle.Ref.SerializedAssetId);
                }

                // Fallback for the case where OnAdded did not initialize the bag. The rest of the
                // frame is skipped if the bag is still missing.
                if (this.propBag == null)
                {
                    this.InitializePropertyBag();
                    if (this.propBag == null)
                        return;

                    this.playerStartingHealth = this.playerHealth.Value;
                }

                // Catches the usual path, where OnAdded set up the bag, so starting health is
                // still captured on the first running frame.
                if (this.playerStartingHealth == 0)
                {
                    this.playerStartingHealth = this.playerHealth.Value;
                }

                // Without a UI model the frame ends here, so movement and combat wait until one
                // exists.
                if (this.UIModel == null)
                {
                    this.UIModel = GenericPlayerFunctions.SetUIModel(this.EntityHandle.Ref.Engine, this.systemProvider);
                    if (this.UIModel == null)
                        return;

                    this.UIModel.setPlayerHealth((int)playerHealth.Value);
                }

                // Fills the NPC panel on first contact, then hides it once the player is more than
                // 100 scaled units away. Example: NPC at (300,200) and player at (200,120) gives a
                // distance of sqrt(100² + 80²), about 128, which is over 100, so contact ends and
                // the panel hides.
                if (this.CurrentNPC != null && this.touchingNPC)
                {
                    ObjectHandle<CNPCBehavior> npcBehavior = CurrentNPC.GetComponent<CNPCBehavior>();

                    if (!setUpNPCinteration)
                    {
                        this.UIModel.setNPCInfo(this.getCurrentNPCIcon(), this.getCurrentNPCIconSourceRect(), this.getCurrentNPCText());

                        // The portrait animation is read from the NPC's property bag by its
                        // literal key, the same key the icon helpers use.
                        var currentNPCIconAnimation = this.CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                        if (currentNPCIconAnimation != null)
                        {
                            var icon = this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(currentNPCIconAnimation.Ref);
                            UIModel.setNPCAniamtion(icon);
                        }
                        this.UIModel.showNPCPanel();
                        setUpNPCinteration = true;
                    }
                    Vector2 npcPos = npcBehavior.Ref.getPostition();
                    Vector2 playerPos = this.getPosition();

                    Vector2 backToOrigin = new Vector2(npcPos.X - playerPos.X, npcPos.Y - playerPos.Y);
                    float dist = (float)Math.Sqrt(backToOrigin.X * backToOrigin.X + backToOrigin.Y * backToOrigin.Y);
                    if (dist > 100)
                    {
                        this.touchingNPC = false;
                        this.setUpNPCinteration = false;
                        this.UIModel.hideNPCPanel();
                        npcBehavior.Ref.touchingPlayer = false;
                        
                    }
                }


                // Cached once. It requires the player entity to carry a CTileMapTile.
                if (this.layerReference == null)
                {
                    this.layerReference = this.EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
                }

                var rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>().Ref;
                var spriteAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;



                // Searches for a following camera until one is found, then points it at this
                // entity's transform.
                if (followingCamera == null)
                {
                    this.followingCamera = this.EntityHandle.Ref.Engine.FindComponent<C2DFollowingCamera>();

                    if (followingCamera != null)
                    {
                        this.followingCamera.Ref.SetToFollow(this.EntityHandle.Ref.Transform.Ref);
                    }
                }

                // Repeats the distance rule above, but this pass clears only the two contact
                // flags.
                if (this.CurrentNPC != null && this.touchingNPC)
                {
                    ObjectHandle<CNPCBehavior> npcBehavior = CurrentNPC.GetComponent<CNPCBehavior>();

                    Vector2 npcPos = npcBehavior.Ref.getPostition();
                    Vector2 playerPos = this.getPosition();

                    Vector2 backToOrigin = new Vector2(npcPos.X - playerPos.X, npcPos.Y - playerPos.Y);
                    float dist = (float)Math.Sqrt(backToOrigin.X * backToOrigin.X + backToOrigin.Y * backToOrigin.Y);
                    if (dist > 100)
                    {
                        this.touchingNPC = false;
                        npcBehavior.Ref.touchingPlayer = false;
                    }
                }


                if (gameRunning)
                {
                    var input = this.systemProvider.GetSystem<IInputSystem>();
                    InputMapping defaultMapping = input.Mapping;
                    ScreenInputMap inputMap = defaultMapping.DefaultAllScreen;

                    var primaryTouch = inputMap.PrimaryTouch();

                    // Speed ramps while either axis is non-zero and is clamped to move speed.
                    // Example: accel 5 and move speed 1 at 60 fps adds about 0.083 each frame and
                    // hits the cap after about 12 frames. With no input, speed drops to 0 at once.
                    if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() != 0 || input.Mapping.GetAxisMap("Joystick Y").GetAxisValue() != 0)
                    {
                        currentVelocity += (accelProperty.Value) * (float)time.ElapsedGameTime.TotalSeconds;
                        if(currentVelocity >= moveSpeedProperty.Value)
                        {
                            currentVelocity = moveSpeedProperty.Value;
                        }
                        
                        inputTimePassed = 0;
                    }
                    else
                    {
                        currentVelocity = 0;
                    }

                    // Velocity is the raw axis vector scaled by currentVelocity. Dodge and
                    // knockback below may overwrite it in the same frame.
                    rigidBody.Velocity = new Vector3(input.Mapping.GetAxisMap("Joystick X").GetAxisValue(), input.Mapping.GetAxisMap("Joystick Y").GetAxisValue(), 0) * currentVelocity;

                   
                    //Check to see what the right direction inputs are

                    direction = new Vector2(input.Mapping.GetAxisMap("Joystick 2X").GetAxisValue(), input.Mapping.GetAxisMap("Joystick 2Y").GetAxisValue());
                    // A zero right stick falls back to the movement stick.
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(input.Mapping.GetAxisMap("Joystick X").GetAxisValue(), input.Mapping.GetAxisMap("Joystick Y").GetAxisValue());
                    }
                    // If both sticks rest, the vector is zero and MonoGame's Normalize gives NaN
                    // components. Every comparison below is then false, so facing and animation
                    // stay as they were.
                    direction.Normalize();
                    // The left test is its own if, and the chain after it starts with the right
                    // test. For (-0.6, 0.8) the left branch runs and then the up branch too, so
                    // facing ends as (0,1). For (0.6, 0.8) only the right branch runs.
                    if (direction.X < 0 && !this.dying)
                    {
                        keyboardReleased = false;
                        // Walking animations yield to attack and dodge animations. A dodge moves
                        // at five times the current speed along the aim direction. The timer
                        // advances only while the stick holds a direction that reaches one of
                        // these branches.
                        if (!attackAnimating && !dodging)
                        {
                            spriteAnimator.StartAnimation(this.moveLeftAnimationProperty.Value.Ref, false, true, false);
                        }
                        else if (dodging)
                        {
                            dodgeTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                            rigidBody.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity * 5;
                            // The animation length is in seconds and the timer is in milliseconds,
                            // so the length is multiplied by 1000.
                            if (dodgeTimePassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000))
                            {
                                
                                this.dodging = false;
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            spriteAnimator.StartAnimation(this.dodgeLeftAnimationProperty.Value.Ref, false, false, false);
                        }
                        facingDirection = new Vector2(-1, 0);
                        inputTimePassed = 0;
                    }

                    if (direction.X > 0 && !this.dying)
                    {
                        keyboardReleased = false;
                        if (!attackAnimating && !dodging)
                        {
                            
                            spriteAnimator.StartAnimation(this.moveRightAnimationProperty.Value.Ref, false, true, false);
                        }
                        else if (dodging)
                        {
                            dodgeTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                            rigidBody.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity * 5;
                            if (dodgeTimePassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000))
                            {
                                
                                this.dodging = false;
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            spriteAnimator.StartAnimation(this.dodgeRightAnimationProperty.Value.Ref, false, false, false);
                        }
                        facingDirection = new Vector2(1, 0);
                        inputTimePassed = 0;
                    }
                    else if (direction.Y > 0.45 && !this.dying)
                    {

                        keyboardReleased = false;
                        if (!attackAnimating && !dodging)
                        {
                            spriteAnimator.StartAnimation(this.moveUpAnimationProperty.Value.Ref, false, true, false);
                        }
                        else if (dodging)
                        {
                            dodgeTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                            rigidBody.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity * 5;
                            if (dodgeTimePassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000))
                            {
                                
                                this.dodging = false;
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            spriteAnimator.StartAnimation(this.dodgeUpAnimationProperty.Value.Ref, false, false, false);
                        }

                        facingDirection = new Vector2(0, 1);


                        inputTimePassed = 0;
                    }
                    else if (direction.Y < -0.45 && !this.dying)
                    {

                        keyboardReleased = false;
                        if (!attackAnimating && !dodging)
                        {
                            spriteAnimator.StartAnimation(this.moveDownAnimationProperty.Value.Ref, false, true, false);
                        }
                        else if (dodging)
                        {
                            dodgeTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                            rigidBody.Velocity = new Vector3(direction.X, direction.Y, 0) * currentVelocity * 5;
                            if (dodgeTimePassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000))
                            {
                                
                                this.dodging = false;
                                currentVelocity = moveSpeedProperty.Value;
                            }
                            spriteAnimator.StartAnimation(this.dodgeDownAnimationProperty.Value.Ref, true, false, false);
                        }
                        facingDirection = new Vector2(0, -1);

                        inputTimePassed = 0;
                    }



                    // attacking
                    if (attacking && !dying)
                    {
                        this.attackAnimationTimePassed += (float)time.ElapsedGameTime.TotalMilliseconds;
                        if (attackLeft != null && attackLeft.Value != null && attackLeft.Value.Ref != null)
                        {
                            attackAnimating = true;
                            if (facingDirection == new Vector2(1, 0))
                            {
                                spriteAnimator.StartAnimation(this.attackRight.Value.Ref, false, false, false);
                            }

                            if (facingDirection == new Vector2(-1, 0))
                            {
                                spriteAnimator.StartAnimation(this.attackLeft.Value.Ref, false, false, false);
                            }

                            if (facingDirection == new Vector2(0, -1))
                            {
                                spriteAnimator.StartAnimation(this.attackDown.Value.Ref, false, false, false);
                            }
                            if (facingDirection == new Vector2(0, 1))
                            {
                                spriteAnimator.StartAnimation(this.attackUp.Value.Ref, false, false, false);
                            }
                        }

                        float aniDur = spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000;
                    }


                    // World position times 100, the same scale getPosition uses.
                    playerPosition = new Vector2(transform.Ref.Position.X * 100, transform.Ref.Position.Y * 100);
                    // The end of the fire cooldown also ends the attack animation state. Example:
                    // attack speed 0.5 sets nextFire 500 ms ahead, and the attack flags clear on
                    // the first frame after that.
                    if (timePassed > nextFire)
                    {
                        this.attacking = false;
                        this.attackAnimating = false;

                    }

                    // Buttons
                    if (input.Mapping.GetButton("PGDB").Pressed() && dodging == false || input.RawKeyboard.Pressed(Keys.RightControl) && dodging == false)
                    {
                        if(this.dodgeSound != null && this.dodgeSound.Value != null && this.dodgeSound.Value.ReferenceIsValid)
                        {
                            this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.dodgeSound.Value.Ref, false);
                        }
                        dodging = true;
                        dodgeTimePassed = 0;
                        buttonPush = true;
                    }
                    else if ((input.Mapping.GetButton("PGDA").Pressed() && timePassed > nextFire) || (input.RawKeyboard.Check(Keys.Space) && timePassed > nextFire))
                    {

                        this.nextFire = this.timePassed + (attackSpeedProperty.Value * 1000);// Longer the interval for nextFire the slower the spawn speed
                        inputTimePassed = 0;
                        buttonPush = true;
                        attackAnimationTimePassed = 0;


                        // Shooting needs a projectile prefab. Without one, the cooldown still
                        // advances.
                        if (this.projectileObject != null && this.projectileObject.Value != null && projectileObject.Value.Ref != null)
                        {
                            this.shootProjectile(this.facingDirection);
                        }
                    }
                    buttonPush = false;

                    // Restarts idle every frame once 5000 ms pass without input. The counter stops
                    // there until a direction or attack resets it.
                    if (inputTimePassed > 5000 && !this.dying)
                    {
                        spriteAnimator.StartAnimation(this.idleAnimationProperty.Value.Ref, false, true, false);
                    }
                    else
                    {
                        inputTimePassed += time.ElapsedGameTime.TotalMilliseconds;
                    }


                    // A melee entity that has lived longer than 500 ms is removed from its scene
                    // and unloaded from the asset cache.
                    if (this.currentMelee != null && currentMelee.ReferenceIsValid && this.currentMelee.Ref.getTimeAlive() > 500)
                    {
                        this.currentMelee.Ref.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.currentMelee.Ref.EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(currentMelee.Ref.EntityHandle.Ref);
                    }


                    // For 200 ms the velocity is the monster's knockback strength times the
                    // contact normal. After that, the player is sent the opposite way at move
                    // speed.
                    if (startKnockback && !dying)
                    {
                        knockbackTimePassed += time.ElapsedGameTime.TotalMilliseconds;

                        Vector3 knockbackMovement = new Vector3(this.monster.Ref.getKnockback() * collisionDirectionForKnockback.X, this.monster.Ref.getKnockback() * collisionDirectionForKnockback.Y, 0);
                        EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = knockbackMovement;

                        spriteAnimator.StartAnimation(this.idleAnimationProperty.Value.Ref, false, false, true);

                        if (knockbackTimePassed > 200)
                        {
                            startKnockback = false;
                            EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(moveSpeedProperty.Value * -collisionDirectionForKnockback.X, moveSpeedProperty.Value * -collisionDirectionForKnockback.Y, 0);
                        }
                    }

                    // Death starts below 1 health, so 0.5 already counts. The death animation
                    // plays, or idle if none is set. Once its length has passed, a respawning
                    // checkpoint restores position and starting health. Otherwise GameOver is
                    // requested.
                    if (playerHealth.Value < 1)
                    {
                        dying = true;
                        currentVelocity = 0;
                        if (deathAnimationProperty != null)
                        {
                            if (deathAnimationProperty.Value != null)
                            {
                                spriteAnimator.StartAnimation(this.deathAnimationProperty.Value.Ref, false, false, true);
                            }
                            else
                            {
                                spriteAnimator.StartAnimation(this.idleAnimationProperty.Value.Ref, false, false, true);
                            }


                            dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;



                            if (dyingtimepassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000) && CurrentCheckPoint != null)
                            {

                                // Respawn is called first; its canRespawn result then decides
                                // between respawning and ending the game.
                                CurrentCheckPoint.Respawn();
                                if (CurrentCheckPoint.canRespawn == true)
                                {
                                    this.dying = false;
                                    this.transform.Ref.Position = CurrentCheckPoint.getPosition();
                                    this.playerHealth.Value = playerStartingHealth;
                                    if (UIModel != null)
                                    {
                                        this.UIModel.setPlayerHealth((int)this.playerHealth.Value);
                                    }
                                    dyingtimepassed = 0;
                                    return;
                                }
                                var gameLifeCycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                if (gameLifeCycle != null)
                                {
                                    gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                    return;
                                }
                            }
                            else if(dyingtimepassed > (spriteAnimator.CurrentAnimation.Ref.MaxDuration * 1000))
                            {
                                var gameLifeCycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                if (gameLifeCycle != null)
                                {
                                    gameLifeCycle.Ref.GameOver("", allCollectables, collectablesCollected);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a projectile from the prefab property one world unit ahead along facing, with
        /// 0.15 added to X. Example: a player at (2,3) facing left spawns it at (1.15, 3). The
        /// projectile is marked as the player's own so the collision handler ignores it, and
        /// bulletDamageBoost is added to its "Missile Damage".
        /// </summary>
        private void shootProjectile(Vector2 direction)
        {
            if (projectileObject!= null && projectileObject.Value != null)
            {
                var prefabHandle = projectileObject.Value;

                var prefab = this.systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(prefabHandle.Ref);
                // The instantiated prefab's wrapped object becomes an entity handle through the
                // asset cache of the system provider it came from.
                var entity = (ObjectHandle<EntityBase>)prefab.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(prefab.WrappedObject.BaseRef);

                entity.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X + (this.facingDirection.X + .15f), this.EntityHandle.Ref.Transform.Ref.Position.Y + (this.facingDirection.Y), 0);

                var projectile = entity.Ref.GetComponent<CProjectile>();

                if (projectile != null)
                {
                    projectile.Ref.CurrentDirection = direction;
                    projectile.Ref.originatedFromPlayer = true;
                    entity.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<float>("Missile Damage", false).Value += this.bulletDamageBoost;
                }

                // Turns on the attack animation in Update until the fire cooldown passes.
                this.attacking = true;

                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(entity);
            }
        }

        /// <summary>
        /// World position scaled by 100, the scale used for the NPC distance checks. It returns
        /// (100,100) until the transform is known.
        /// </summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                return new Vector2(transform.Ref.Position.X * 100f, transform.Ref.Position.Y * 100f);
            }
            return new Vector2(100, 100);
        }

        public float getDamage()
        {
            return this.meleeAttackDamage.Value;
        }

        /// <summary>
        /// Rounds fractional health up. For example, 2.3 reports as 3.
        /// </summary>
        public float getHealth()
        {
            return (float)Math.Ceiling(this.playerHealth.Value);
        }
        /// <summary>
        /// Subtracts damage, updates the UI and sets velocity along the given direction times
        /// knockAmount. Update assigns velocity again on its next full pass, so this push lasts
        /// until then.
        /// </summary>
        public void getHit(int damage, float knockAmount, Vector3 direction)
        {
            playerHealth.Value -= damage;
            if (UIModel != null)
            {
                this.UIModel.setPlayerHealth((int)this.playerHealth.Value);
            }
            Vector3 knockbackMovement = new Vector3(direction.X, direction.Y, 0);
            EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity = knockbackMovement * knockAmount;
        }

        /// <summary>
        /// Texture of the first frame of the NPC's portrait animation, taken from its source atlas.
        /// It returns null when there is no NPC or no portrait, and it needs at least one frame.
        /// </summary>
        public ObjectHandle<STexture> getCurrentNPCIcon()
        {
            if (CurrentNPC != null)
            {
                var animation = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (animation != null)
                {
                    return this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(animation.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
                }
            }
            return null;
        }

        /// <summary>
        /// Source rectangle of the portrait's first frame inside its atlas texture. It falls back
        /// to an empty rectangle.
        /// </summary>
        public Rectangle getCurrentNPCIconSourceRect()
        {
            if (CurrentNPC != null)
            {
                var animation = CurrentNPC.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CNPCPlayerPortraitAnimation", false).Value;
                if (animation != null)
                {
                    return animation.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
                }
            }
            return new Rectangle(0,0,0,0);
        }

        /// <summary>
        /// Returns the NPC's text and caches it in NPCText. A fixed fallback message is returned
        /// when the NPC, its component or the text is missing.
        /// </summary>
        public string getCurrentNPCText()
        {
            if (CurrentNPC != null)
            {
                var npcComp = CurrentNPC.GetComponent<CNPCBehavior>();
                if (npcComp != null && npcComp.Ref != null && npcComp.Ref.NPCTextProperty != null)
                {
                    if (npcComp.Ref.NPCTextProperty.Value != null)
                    {
                        NPCText = npcComp.Ref.NPCTextProperty.Value;
                        return NPCText;
                    }
                    return "Something is broken if you could tell quietbadger in the discord server that this happened that would be so nice.";
                }
            }
            return "Something is broken if you could tell quietbadger in the discord server that this happened that would be so nice.";
            
        }

        // --------------------------
        // Message Handling

        public void LevelStart()
        {
            // Enables Update. Timers and input handling only advance from here until LevelEnd.
            this.gameRunning = true;
        }
        public void LevelEnd()
        {
            this.gameRunning = false;
        }
        // -------------------------
        // Misc Extra



        private ObjectHandle<CMeleeAttack> attack()
        {
            var filePathSystem = this.systemProvider.GetSystem<IFilePathSystem>();
            var cache = this.systemProvider.GetSystem<IAssetCacheSystem>();

            EntityBase attack = new EntityBase("Melee", this.systemProvider);

            attack.AddComponent<CTransform>(new CTransform(this.systemProvider));
            attack.Transform.Ref.Position = new Vector3(this.EntityHandle.Ref.Transform.Ref.Position.X + (this.facingDirection.X), this.EntityHandle.Ref.Transform.Ref.Position.Y + (this.facingDirection.Y), 0);
            CPropertyBag cPropertyBag = new CPropertyBag(this.systemProvider);
            attack.AddComponent<CPropertyBag>(cPropertyBag);
            CRigidBody attackRigidbody = new CRigidBody(0, 0, this.systemProvider);
            attack.AddComponent<CRigidBody>(attackRigidbody);
            // The corners at ±0.5 make a box one unit square around the transform. As a trigger,
            // it reports contacts without blocking movement.
            CRectangleCollider attackBox = new CRectangleCollider(new Vector2(-.5f, .5f), new Vector2(.5f, -.5f), this.systemProvider);
            attack.AddComponent<CRectangleCollider>(attackBox);
            attackBox.IsTrigger = true;
            this.attacking = true;
            attack.AddComponent<CMeleeAttack>(new CMeleeAttack(this.systemProvider));
            attack.GetComponent<CMeleeAttack>().Ref.CurrentDirection = this.facingDirection;
            attack.GetComponent<CMeleeAttack>().Ref.Damage = getDamage();
            attack.GetComponent<CMeleeAttack>().Ref.setPlayer(this.EntityHandle.Ref.GetComponent<CMazePlayer>());


            this.EntityHandle.Ref.ParentScene.Ref.AddEntity(cache.RequestHandleForAsset<EntityBase>(attack));
            if(this.meleeSound != null && this.meleeSound.Value != null && this.meleeSound.Value.ReferenceIsValid)
            {
                this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.meleeSound.Value.Ref, false);
            }
            return attack.GetComponent<CMeleeAttack>();

        }

        /// <summary>
        /// Moves the existing marker to a location and restarts its animation. It does nothing when
        /// no marker animation is set.
        /// </summary>
        private void moveLocationSpawner(Vector2 location)
        {
            if(this.locationMarkerAnimationProperty != null && this.locationMarkerAnimationProperty.Value != null)
            {
                this.locationMarker.Transform.Ref.Position = new Vector3(location.X, location.Y, 0);

                CSpriteAnimator marker = this.locationMarker.GetComponent<CSpriteAnimator>().Ref;
                CPropertyBag bag = this.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref;
                marker.StartAnimation(bag.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameLocationMarkerAnimation, false).Value.Ref, true, false, true);
            }
        }

        /// <summary>
        /// Creates a marker entity offset by facing on X only. It is added to the scene only when a
        /// marker animation is set, and it renders that animation's first frame image. Otherwise
        /// null is returned and the entity is not added.
        /// </summary>
        private EntityBase spawnLocationMarker(Vector2 location)
        {
            var filePathSystem = this.systemProvider.GetSystem<IFilePathSystem>();
            var cache = this.systemProvider.GetSystem<IAssetCacheSystem>();

            EntityBase marker = new EntityBase("LocationMarker", this.systemProvider);

            marker.AddComponent<CTransform>(new CTransform(this.systemProvider));
            marker.Transform.Ref.Position = new Vector3(location.X + this.facingDirection.X, location.Y, 0);
            CPropertyBag cPropertyBag = new CPropertyBag(this.systemProvider);
            marker.AddComponent<CPropertyBag>(cPropertyBag);

            CPropertyBag propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref;
            if (this.locationMarkerAnimationProperty != null && this.locationMarkerAnimationProperty.Value != null)
            {
                SpriteAnimation animationToStart = propBag.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameLocationMarkerAnimation, false).Value.Ref;
                var spriteRender = new CSpriteRender(animationToStart.AnimationFrames[0].Ref.FrameImage.Ref, CaldaTra.Graphics.DrawCommandBase.BlendState.AlphaBlend, CaldaTra.Graphics.DrawCommandBase.DepthBuffer.DepthRead, this.systemProvider);
                CSpriteAnimator spriteAnimation = new CSpriteAnimator(animationToStart, this.systemProvider);


                marker.AddComponent<CSpriteRender>(spriteRender);
                marker.AddComponent<CSpriteAnimator>(spriteAnimation);

                spriteAnimation.StartAnimation(animationToStart, true, false, true);

                this.EntityHandle.Ref.ParentScene.Ref.AddEntity(cache.RequestHandleForAsset<EntityBase>(marker));

                return marker;
            }
            return null;

        }




        /// <summary>
        /// Collision reactions, subscribed in Update. Each component type on the other entity is
        /// tested on its own, so one entity can trigger several reactions. Damage is applied once
        /// per event, so repeated events deal repeated damage.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            try
            {
                if (this.EntityHandle != null && this.EntityHandle.Ref != null)
                {
                    var spriteAnimator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
                    var collidedEntity = e.CollidedEntity.GetComponent<CTileMapCompositeCollider>();

                    //-----------------------------
                    //Monster Collision

                    var monsterBeingCollided = false;
                    // Living top-down monsters deal damage and start knockback along the contact
                    // normal.
                    var monster = e.CollidedEntity.GetComponent<CTopDownMonster>();
                    if (monster != null && monster.ReferenceIsValid && !monster.Ref.dying)
                    {
                        monsterBeingCollided = true;
                        this.monster = e.CollidedEntity.GetComponent<CTopDownMonster>();
                    }

                    // The RPG monster deals damage only when its actuallydamageplayer flag is set.
                    // It causes no knockback.
                    var rpgMonster = e.CollidedEntity.GetComponent<TopDownRPGMonster>();
                    if (rpgMonster != null && rpgMonster.ReferenceIsValid && !rpgMonster.Ref.dying && rpgMonster.Ref.actuallydamageplayer)
                    {
                        var monsterDamageValue = rpgMonster.Ref.getDamage();
                        playerHealth.Value -= monsterDamageValue;
                        if (UIModel != null)
                        {
                            this.UIModel.setPlayerHealth((int)this.playerHealth.Value);
                        }
                    }

                    if (monsterBeingCollided == true)
                    {
                        var monsterDamageValue = monster.Ref.getDamage();
                        playerHealth.Value -= monsterDamageValue;
                        if (UIModel != null)
                        {
                            this.UIModel.setPlayerHealth((int)this.playerHealth.Value);
                        }
                        
                        this.startKnockback = true;
                        this.knockbackTimePassed = 0;
                        this.collisionDirectionForKnockback = e.ContactInformation.ContactNormal;
                    }

                    //-----------------------------
                    //Collectables

                    var collectableIsTouched = e.CollidedEntity.GetComponent<CCollectable>();
                    // Pickups are counted by the id of their parent prefab, so copies of one
                    // prefab share an entry. Example: three coins from one prefab give a count of
                    // 3 and one entry in allCollectables. The dying check stops a pickup from
                    // counting again while its death animation plays.
                    if (collectableIsTouched != null && collectableIsTouched.ReferenceIsValid)
                    {
                        var currentScene = this.systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;

                        CCollectable parentCollectable = collectableIsTouched.Ref.ParentTwinPrefabInstance.BaseRef as CCollectable;
                        if (!collectableIsTouched.Ref.dying)
                        {
                            var collectableId = parentCollectable.SerializedAssetId;
                            if(this.collectablesCollected.ContainsKey(collectableId))
                            {
                                this.collectablesCollected[collectableId]++;
                            }
                            else
                            {
                                this.collectablesCollected[collectableId] = 1;
                            }
                            if(!this.allCollectables.ContainsKey(collectableId))
                            {
                                this.allCollectables[collectableId] = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CCollectable>(parentCollectable);
                            }
                            collectableIsTouched.Ref.startDeathAnimation();
                            if (UIModel != null)
                            {
                                this.UIModel.addMoney(collectableIsTouched.Ref.getValue());
                            }

                        }
                    }

                    //-----------------------------
                    //NPC

                    var NPCIsBeingTouched = e.CollidedEntity.GetComponent<CNPCBehavior>();
                    // Records contact only. Update shows the panel and ends the contact by
                    // distance.
                    if (NPCIsBeingTouched != null && NPCIsBeingTouched.ReferenceIsValid)
                    {
                        touchingNPC = true;
                        this.CurrentNPC = e.CollidedEntity;
                        NPCIsBeingTouched.Ref.touchingPlayer = true;
                    }




                    //-----------------------------
                    //Buildings

                    var buildingIsOnPlayer = e.CollidedEntity.GetComponent<CDoorBehavior>();
                    // A door with a collectable value greater than 0 opens only when the UI money
                    // covers the cost, and that money is spent. Doors with no cost try a matching
                    // held key first and then a generic UI key.
                    if (buildingIsOnPlayer != null && buildingIsOnPlayer.ReferenceIsValid && buildingIsOnPlayer.Ref.getCollectableValue() > 0)
                    {
                        if (buildingIsOnPlayer.Ref.open == false)
                        {
                            if (UIModel != null && UIModel.getMoney() >= buildingIsOnPlayer.Ref.getCollectableValue())
                            {
                                UIModel.useMoney(buildingIsOnPlayer.Ref.getCollectableValue());
                                buildingIsOnPlayer.Ref.openDoor();
                            }

                        }
                    }
                    else if (buildingIsOnPlayer != null && buildingIsOnPlayer.ReferenceIsValid && buildingIsOnPlayer.Ref.open == false)
                    {
                        if (buildingIsOnPlayer.Ref.CheckForKey())
                        {
                            buildingIsOnPlayer.Ref.OpenWithKey(ObjectsHeld);
                        }
                        else if(UIModel.getKeysNumber() > 0)
                        { 
                            if (UIModel != null)
                            {
                                UIModel.useKey();
                            }
                            buildingIsOnPlayer.Ref.openDoor();
                        }
                    }

                    //-----------------------------
                    //Key pickup

                    var keyIsCollidingWithPlayer = e.CollidedEntity.GetComponent<CKeyBehavior>();
                    // Keys are counted per parent prefab id in ObjectsHeld, which OpenWithKey
                    // receives. The dying check stops double pickups during the key's death
                    // animation.
                    if (keyIsCollidingWithPlayer != null && keyIsCollidingWithPlayer.ReferenceIsValid && keyIsCollidingWithPlayer.Ref.dying == false)
                    {
                        inventory_keys++;
                        CKeyBehavior parentKey = keyIsCollidingWithPlayer.Ref.ParentTwinPrefabInstance.BaseRef as CKeyBehavior;
                        var keyId = parentKey.SerializedAssetId;
                        if (!ObjectsHeld.ContainsKey(keyId))
                        {
                            ObjectsHeld.Add(keyId, 0);
                        }
                        ObjectsHeld[keyId] += 1;

                        if (UIModel != null)
                        {
                            this.UIModel.addKeyUI();
                        }
                        keyIsCollidingWithPlayer.Ref.startDeathAnimation();
                    }

                    //----------------------------
                    //Max health upgrade
                    var MaxHealthIsTouched = e.CollidedEntity.GetComponent<CMaxHealthUpgrade>();
                    // Raises current health only. playerStartingHealth, used on respawn, stays as
                    // it was.
                    if (MaxHealthIsTouched != null && MaxHealthIsTouched.ReferenceIsValid && MaxHealthIsTouched.Ref.dying == false)
                    {

                        playerHealth.Value += MaxHealthIsTouched.Ref.getHealthValueUpgrade();
                        if (UIModel != null)
                        {
                            this.UIModel.setPlayerHealth((int)this.playerHealth.Value);
                        }

                        MaxHealthIsTouched.Ref.startDeathAnimation();
                    }

                    //-----------------------------
                    //Projectiles

                    var projectileIsTouch = e.CollidedEntity.GetComponent<CProjectile>();

                    // Projectiles the player fired are ignored. All others subtract their damage.
                    if (projectileIsTouch != null && projectileIsTouch.ReferenceIsValid && projectileIsTouch.Ref.originatedFromPlayer == false)
                    {
                        var projectileDamage = projectileIsTouch.Ref.getDamage();
                        playerHealth.Value -= projectileDamage;
                        if (UIModel != null)
                        {
                            this.UIModel.setPlayerHealth((int)this.playerHealth.Value);
                        }
                    }
                    //-----------------------------
                    //Puzzle Block

                    var puzzleBlockIsTouched = e.CollidedEntity.GetComponent<CPuzzleBlockBehavior>();
                    if (puzzleBlockIsTouched != null && puzzleBlockIsTouched.ReferenceIsValid)
                    {
                        puzzleBlockIsTouched.Ref.touchingPlayer = true;
                    }

                    //-----------------------------
                    //Speed Upgrade
                    var SpeedIsTouched = e.CollidedEntity.GetComponent<CSpeedUpgrade>();
                    // Raises the speed cap that currentVelocity ramps toward.
                    if (SpeedIsTouched != null && SpeedIsTouched.ReferenceIsValid && SpeedIsTouched.Ref.dying == false)
                    {
                        moveSpeedProperty.Value += SpeedIsTouched.Ref.getSpeedUpgradeValue();

                        SpeedIsTouched.Ref.startDeathAnimation();
                    }

                    //-----------------------------
                    //Damage Upgrade
                    var DamageBoostIsTouched = e.CollidedEntity.GetComponent<CDamagePowerup>();
                    // Affects only projectiles spawned afterwards, through shootProjectile.
                    if (DamageBoostIsTouched != null && DamageBoostIsTouched.ReferenceIsValid && DamageBoostIsTouched.Ref.dying == false)
                    {

                        this.bulletDamageBoost += DamageBoostIsTouched.Ref.getDamageUpgradeValue();

                        DamageBoostIsTouched.Ref.startDeathAnimation();
                    }

                    //-----------------------------
                    //Spikes

                    var SpikesIsTouched = e.CollidedEntity.GetComponent<CSpike>();
                    // Spikes end the game at once when no checkpoint is set. With a checkpoint,
                    // health goes to 0 and Update's death path handles the respawn.
                    if (SpikesIsTouched != null && SpikesIsTouched.ReferenceIsValid)
                    {
                        var gameLifeCycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (gameLifeCycle == null)
                        {
                            cb.LogCritical("Can't find {0} so can't end game due to spiked", "GenericGameLifeCycle");
                        }
                        else
                        {
                            if (this.CurrentCheckPoint == null)
                            {
                                gameLifeCycle.Ref.GameOver("Spiked", allCollectables, collectablesCollected);
                            }
                            else if (this.CurrentCheckPoint != null)
                            {
                                this.playerHealth.Value = 0;
                            }
                        }
                    }

                    //-----------------------------
                    //Remove PlayerCollectable
                    var removePlayerCollectable = e.CollidedEntity.GetComponent<CRemovePlayerCollectable>();
                    // Plays the pickup's death animation at the player's position, then takes the
                    // player entity out of the scene and unloads this component.
                    if (removePlayerCollectable != null && removePlayerCollectable.ReferenceIsValid && !removePlayerCollectable.Ref.dying)
                    {
                        removePlayerCollectable.Ref.startDeathAnimation(new Vector2(this.transform.Ref.Position.X, this.transform.Ref.Position.Y));
                        this.EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    }

                    //-----------------------------
                    //FinishLine
                    var finish = e.CollidedEntity.GetComponent<CFinishLine>();
                    // Only a finish line whose scene-to-load value is 0 ends the game with a win
                    // here.
                    if (finish != null && finish.ReferenceIsValid && finish.Ref.sceneToLoadProperty != null && finish.Ref.sceneToLoadProperty.Value == 0)
                    {
                        var gameLifeCycle = this.EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                        if (gameLifeCycle == null)
                        {
                            cb.LogCritical("Can't find {0} so can't end game due to finish line", "GenericGameLifeCycle");
                        }
                        else
                        {
                            gameLifeCycle.Ref.GameOver("You win!", allCollectables, collectablesCollected);
                        }
                    }

                    //----------------
                    //CHeckPPoint
                    var checkPoint = e.CollidedEntity.GetComponent<CCheckPoint>();
                    // The most recently touched checkpoint becomes the respawn point and is marked
                    // activated.
                    if(checkPoint != null && checkPoint.ReferenceIsValid)
                    {
                        this.CurrentCheckPoint = checkPoint.Ref;
                        checkPoint.Ref.activated = true;
                    }
                    //-----------------
                    var QuestObject = e.CollidedEntity.GetComponent<QuestObject>();
                    // Counts quest objects both in total and per parent prefab, and the UI shows
                    // the per-prefab count. Completion is checked against the last quest NPC met.
                    // Example: an NPC needing 3 is marked finished when the third object is
                    // touched. Objects picked up before meeting the NPC still count, because the
                    // total keeps growing.
                    if (QuestObject != null && QuestObject.ReferenceIsValid)
                    {
                        if(QuestObject.Ref.dying == false)
                        {
                            this.questItemCount += 1;
                            QuestObject parentCollectable = QuestObject.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                            var questObjectId = parentCollectable.SerializedAssetId;
                            if (!ObjectsHeld.ContainsKey(questObjectId))
                            {
                                ObjectsHeld.Add(questObjectId, 0);
                            }
                            ObjectsHeld[questObjectId] += 1;

                            if (UIModel != null)
                            {
                                UIModel.setQuestObjectsNumber(ObjectsHeld[questObjectId]);
                            }

                            QuestObject.Ref.startDeathAnimation();
                        }

                        if (this.CurrentQuestNPC != null)
                        {
                            var expectedQuestObjects = this.CurrentQuestNPC.GetComponent<CPropertyBag>().Ref.GetProperty<int>("Number of Quest Objects", false).Value;
                            if (this.questItemCount >= expectedQuestObjects && this.CurrentQuestNPC.GetComponent<CQuestNPC>().Ref != null)
                            {
                                this.CurrentQuestNPC.GetComponent<CQuestNPC>().Ref.questFinished = true;
                            }
                        }

                        
                    }

                    //-----------------------------
                    //For QuestObjectives

                    var questNPC = e.CollidedEntity.GetComponent<CQuestNPC>();
                    // Remembers the quest NPC. Completion is only tested when a quest object is
                    // touched.
                    if (questNPC != null && questNPC.ReferenceIsValid)
                    {
                        this.CurrentQuestNPC = e.CollidedEntity;
                    }


                }
            }
            catch (Exception)
            { 
                throw;
            }

        }
        
    }
}

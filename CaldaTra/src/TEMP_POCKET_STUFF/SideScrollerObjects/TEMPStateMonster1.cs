/*
 * Drives an enemy entity in a side-scroller: it registers editor-facing animation, projectile and
 * scale slots in the entity's property bag, then on each Update lazily finds its sibling
 * components and the player, faces toward the player and, when close enough, ticks a state
 * machine. The path is OnAdded, which calls InitializePropertyBag, then Update, which retries that
 * setup for as long as no property bag has been found and then works through its lookups in order.
 * Collisions arrive through a collider event that Update subscribes to once; player-fired
 * projectiles are consumed there and passed on as a contact direction and a damage value to
 * GoToStaggerState. CurrentDirection, the cached player transform and the initialization flags are
 * the state shared between these methods.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;
using CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods;


using Point = Microsoft.Xna.Framework.Point;


namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    public class TEMPStateMonster1 : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        /// <summary>
        /// Each constant is the key of one property-bag entry; InitializePropertyBag uses the same
        /// constant to create the entry and to fetch its Property handle, so a mismatch would leave
        /// the handle unresolved.
        /// </summary>
        public const string PropertyBagNameWanderRightAnimation1 = "TEMPStateMonster1 WanderRight Animation";
        public Property<ObjectHandle<SpriteAnimation>> wanderRightAnimationProperty;

        public const string PropertyBagNameWanderLeftAnimation1 = "TEMPStateMonster1 WanderLeft Animation";
        public Property<ObjectHandle<SpriteAnimation>> wanderLeftAnimationProperty;

        public const string PropertyBagNameAggroRightAnimation1 = "TEMPStateMonster1 Aggro Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> aggroRightAnimationProperty;

        public const string PropertyBagNameAggroLeftAnimation1 = "TEMPStateMonster1 Aggro Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> aggroLeftAnimationProperty;


        public const string PropertyBagNameProjectileObject1 = "TEMPStateMonster1ProjectTileObjectProperty";
        Property<ObjectHandle<PrefabWrapper>> projectileObject;
        

        public const string PropertyBagNameShootRightAnimation1 = "TEMPStateMonster1 Shoot Right Animation";
        Property<ObjectHandle<SpriteAnimation>> shootRightAnimationProperty;

        public const string PropertyBagNameShootLeftAnimation1 = "TEMPStateMonster1 ShootLeft Animation";
        Property<ObjectHandle<SpriteAnimation>> shootLeftAnimationProperty;


        public const string PropertyBagNameStaggerRightAnimation1 = "TEMPStateMonster1 Stagger Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

        public const string PropertyBagNameStaggerLeftAnimation1 = "TEMPStateMonster1 Stagger Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;

        public const string PropertyBagNameDeathRightAnimation1 = "TEMPStateMonster1  Death Right Animation";
        Property<ObjectHandle<SpriteAnimation>> deathRightAnimationProperty;

        public const string PropertyBagNameDeathLeftAnimation1 = "TEMPStateMonster1  Death Left Animation";
        Property<ObjectHandle<SpriteAnimation>> deathLeftAnimationProperty;


        public const string PropertyBagNameScaleProperty1 = "TEMPMonster1ScaleProperty";
        Property<float> scaleProperty;



        private bool gameRunning;

        private bool propertyBagInitialized;


        ObjectHandle<CPropertyBag> propBag;

        public Microsoft.Xna.Framework.Vector2 animationDirection = new Vector2(1, 0);
        public CSpriteAnimator animator;





        /// <summary>
        /// Ticked only from Update, and only once statesInitialized is true, dying is false and the
        /// player is within the distance threshold.
        /// </summary>
        StateMachine StateMachine;
        public ObjectHandle<CRigidBody> rigidBody;
        public CTransform transform;
        public bool onGround = false;

        public Vector2 direction = new Vector2(0, 0);
        public const string PropertyNameCurrentDirection = "TEMPStateMonster1CurrentDirection";
        PropertyMetadata<Vector2> CurrentDirectionMetadata;
        public Property<Vector2> CurrentDirectionProperty;


        /// <summary>
        /// Reads and writes go straight through to the component property, whose default of (-1, 0)
        /// is set in InitializeProperties.
        /// </summary>
        public Vector2 CurrentDirection { get { return CurrentDirectionProperty.Value; } set { CurrentDirectionProperty.Value = value; } }





        public float maxWanderSpeed = 2.0f;
        public float maxAggroSpeed = 1.0f;
        public float wanderAcceleration = 0.30f;
        public float aggroAcceleration = 1.00f;
        public float deceleration = 1.0f;
        public float friction = 0.5f;
        public float speed;





        /// <summary>
        /// Found by an engine-wide search for a StatePlayer component; the component and its
        /// transform below are derived from it when it is found.
        /// </summary>
        ObjectHandle playerReferenceHandle;
        ComponentBase playerReferenceComponent;
        public CTransform playerReferenceTransform;
        /// <summary>
        /// Counts search attempts so the engine-wide lookup stops after 1000 failed frames; it is
        /// reset to 0 whenever a found player reference goes stale.
        /// </summary>
        private int playerCheckCount;



        public Vector2 playerPosition = new Vector2(0, 0);





        private bool statesInitialized;


        StaggerState staggerState;
        DeathState deathState;
        private float Health = 5;
        public List<State> States = new List<State>();

        private bool collisionConfigured;

        private ObjectHandle<CTileMapLayer> layerReference;





        public TEMPStateMonster1(ISystemProvider systemProvider) : base(systemProvider)
        {
            

        }



        /// <summary>
        /// Toggle gameRunning from the game-state messages; nothing else in this class reads the
        /// flag.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }



        public void LevelEnd()
        {
            gameRunning = false;
        }



        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Registers the direction as a component property defaulting to (-1, 0) and then
            // caches its Property handle, so CurrentDirection can be used from here on.
            CurrentDirectionMetadata = this.CreateProperty(
    PropertyNameCurrentDirection,
    "category",
    "description",
    true,
    string.Empty,
    new Vector2(-1, 0)
    );

            CurrentDirectionProperty = this.GetProperty(CurrentDirectionMetadata);


            // Clearing this makes the next Update search for a collider again and subscribe to its
            // collision event.
            this.collisionConfigured = false;
        }





        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            // May find no property bag yet; Update repeats the call while propBag is still null.
            this.InitializePropertyBag();


        }



        private void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                // Returning early leaves propertyBagInitialized false, so a later call runs this
                // whole creation block again.
                propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (propBag == null)
                {
                    return;
                }
                // Every entry follows the same three steps: create it with a null default, give it
                // a friendly display name, then cache the Property handle in the matching field.
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameWanderRightAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameWanderRightAnimation1] = "Idle Right";
                wanderRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameWanderRightAnimation1);
                
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameWanderLeftAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameWanderLeftAnimation1] = "Idle Left";
                wanderLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameWanderLeftAnimation1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameAggroRightAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameAggroRightAnimation1] = "Move Right";
                aggroRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameAggroRightAnimation1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameAggroLeftAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameAggroLeftAnimation1] = "Move Left";
                aggroLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameAggroLeftAnimation1);

                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(TEMPStateMonster1.PropertyBagNameProjectileObject1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameProjectileObject1] = "Projectile";
                projectileObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(TEMPStateMonster1.PropertyBagNameProjectileObject1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameShootRightAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameShootRightAnimation1] = "Shoot Right";
                shootRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameShootRightAnimation1);


                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameShootLeftAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameShootLeftAnimation1] = "Shoot Left";
                shootLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameShootLeftAnimation1);


                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameStaggerRightAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameStaggerRightAnimation1] = "Damaged Right";
                staggerRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameStaggerRightAnimation1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameStaggerLeftAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameStaggerLeftAnimation1] = "Damaged Left";
                staggerLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameStaggerLeftAnimation1);

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameDeathRightAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameDeathRightAnimation1] = "Death Right";
                deathRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameDeathRightAnimation1);


                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameDeathLeftAnimation1, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameDeathLeftAnimation1] = "Death Left";
                deathLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TEMPStateMonster1.PropertyBagNameDeathLeftAnimation1);


                // Scale is the only non-handle entry; it defaults to 1.0 and is filed under the
                // physics category rather than the default one.
                propBag.Ref.CreateProperty<float>(TEMPStateMonster1.PropertyBagNameScaleProperty1, "", "", true, false, false, 1.0f);
                propBag.Ref.FriendlyNameMapping[TEMPStateMonster1.PropertyBagNameScaleProperty1] = "Scale      ";
                propBag.Ref.PropertyCategory[TEMPStateMonster1.PropertyBagNameScaleProperty1] = "CPropBagCategory_physics";
                this.scaleProperty = propBag.Ref.GetProperty<float>(TEMPStateMonster1.PropertyBagNameScaleProperty1);


            }

            // this shouldn't warrant its own block really, since the property bag is just an easier way (better byte management)
            // for setting values that normall cannot be created and set on the .monster files for the component.
            // ex. i cannot create a 'sprite animation' type property from the get go, so instead we use handles
            // but this means i cannot do it in the above block.
            animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = this.EntityHandle.Ref.GetComponent<CTransform>().Ref;
            



            // Set only after the bag was found, so repeat calls skip the creation block but still
            // refetch the animator and transform and apply the scale again.
            propertyBagInitialized = true;


            // Scale calculations for the monster         
            float scale = 1.0f;
            if (scaleProperty != null)
            {
                scale = scaleProperty.Value;
            }
            // Clamps tiny or negative scales, for example 0.05 or -2 becomes 0.1, while 2.5 passes
            // through unchanged.
            if (scale < 0.1f)
            {
                scale = 0.1f;
            }

            // X and Y take the same factor; Z stays 1.0 so depth is not affected.
            this.EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1.0f));
        }


        /// <summary>
        /// Called from Update each frame in which the player reference is valid and
        /// statesInitialized is still false.
        /// </summary>
        private void InitializeStates()
        {

            
        }
        /// <summary>
        /// While true, Update skips the state machine tick.
        /// </summary>
        bool dying;






        public override void Update(GameTime time)
        {
            base.Update(time);
            // Nothing else in Update runs until the property bag exists, because the animation and
            // scale handles depend on it.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }

            // Looked up once; after a successful lookup the handle is kept for the life of the
            // component.
            if (rigidBody == null)
            {
                rigidBody = this.EntityHandle.Ref.GetComponent<CRigidBody>();
            }

            // Subscribes at most once; the flag is set only when a collider is actually found, so
            // the search repeats each frame until then.
            if (!collisionConfigured)
            {
                var col = (this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider)).BaseRef as IComponentCollider);
                if (col != null)
                {
                    col.EntityCollisionEvent += Col_EntityCollisionEvent;
                    collisionConfigured = true;
                }
                // This log line is written on every frame that begins with collisionConfigured
                // false, including the frame that finally subscribes.
                cb.LogCritical("I BE PLAYER {0}", this.EntityHandle.Ref.SerializedAssetId);
            }

            if (this.layerReference == null)
            {
                // Assumes the entity also carries a CTileMapTile; its parent layer is cached the
                // first time through.
                this.layerReference = this.EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }




            // Example: with no player present, frames 1 through 1000 each run one search, after
            // which the search stops until a stale reference resets the counter.
            if (playerCheckCount < 1000 && playerReferenceHandle == null)
            {
                playerReferenceHandle = this.EntityHandle.Ref.Engine.FindComponentOfBaseType(typeof(StatePlayer));

                if (playerReferenceHandle != null)
                {
                    playerReferenceComponent = (ComponentBase)playerReferenceHandle.BaseRef;

 

                    // The player's transform is cached here, so the position reads further down
                    // need no repeated component lookup.
                    playerReferenceTransform = playerReferenceComponent.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                }


                playerCheckCount++;
            }

            if (playerReferenceHandle != null)
            {
                // A null BaseRef means the found player component no longer exists.
                if (playerReferenceHandle.BaseRef != null)
                {

                    this.playerPosition = new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y);
                    if (!statesInitialized)
                    {
                        InitializeStates();
                    }
                }
                else
                {
                    // Clearing both fields restarts the search with a fresh budget of 1000
                    // attempts.
                    playerReferenceHandle = null;
                    playerCheckCount = 0;
                }
            }

            // playerReferenceTransform is read unconditionally below, so this block relies on
            // states being initialized only after a player was found.
            if (statesInitialized)
            {
                float dist = Distance.calculateWithVectors(new Vector2(playerReferenceTransform.Position.X, playerReferenceTransform.Position.Y), new Vector2(this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, this.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y));

                // Faces toward the player on X and keeps the Y component; for example, monster X =
                // 50 and player X = 80 gives (1, y), while equal X values give (-1, y).
                if (this.EntityHandle.Ref.Transform.Ref.Position.X < playerReferenceTransform.Position.X)
                {
                    this.CurrentDirection = new Vector2(1, this.CurrentDirection.Y);
                }
                else
                {
                    this.CurrentDirection = new Vector2(-1, this.CurrentDirection.Y);
                }
                // 12 is compared against whatever Distance.calculateWithVectors returns for the
                // two X/Y positions; beyond it the state machine is not ticked at all.
                if (!dying && dist <= 12)
                {
                    StateMachine.Update(time);
                }
            }

        }



        /// <summary>
        /// Handles the collider's event; only projectiles flagged as coming from the player, and
        /// not already dying, cause damage.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {

            if (EntityHandle != null)
            {
                if (EntityHandle.Ref != null)
                {

                    // The other entity may carry no CProjectile, or an invalid handle, in which
                    // case the collision is ignored.
                    ObjectHandle<CProjectile> hbox = e.CollidedEntity.GetComponent<CProjectile>();
                    if (hbox != null && hbox.ReferenceIsValid)
                    {
                        if (hbox.Ref.originatedFromPlayer && !hbox.Ref.dying)
                        {
                            Vector3 PlayerPos = hbox.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref.Position;

                            // Points from this monster toward the projectile (held in PlayerPos);
                            // for example, projectile at (10, 4) and monster at (7, 0) give (3,
                            // 4), which normalizes to (0.6, 0.8).
                            Vector2 contact = new Vector2(PlayerPos.X - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.X, PlayerPos.Y - EntityHandle.Ref.GetComponent<CTransform>().Ref.Position.Y);
                            contact.Normalize();
                            // Marking the projectile dying makes the check above fail for any
                            // later collision with it, so one projectile is counted only once.
                            hbox.Ref.dying = true;

                            float damage = hbox.Ref.getDamage();


                            // Knockback is passed as 0 from this handler; only the direction and
                            // the projectile's damage vary.
                            GoToStaggerState(contact, damage, 0);



                        }

                    }
                }
            }
        }
        /// <summary>
        /// Receives a unit contact direction pointing toward the hit source, the damage amount and
        /// a knockback value.
        /// </summary>
        public void GoToStaggerState(Vector2 contactDirection, float damage, float knockback)
        {

        }
    }
}

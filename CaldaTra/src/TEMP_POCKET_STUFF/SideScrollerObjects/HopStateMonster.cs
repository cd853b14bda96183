/*
 * Defines an entity component for a hopping monster. It registers its sprite animations and a
 * projectile prefab as editable slots in the entity's property bag, and adds a direction property
 * whose default is (-1, 0). Setup happens in two places: OnAdded tries to register the bag slots
 * once, and Update keeps retrying until a property bag is found. After that, Update caches the
 * owning tile's layer and forwards each frame to the state machine if one is assigned. LevelStart
 * and LevelEnd toggle a running flag, and health becomes 5 once the bag is set up.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.ForcedStates;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    /// <summary>
    /// Derives from CScriptable. Its InitializeProperties, OnAdded and Update overrides below drive
    /// all of this component's setup.
    /// </summary>
    public class HopStateMonster : CScriptable, IGameStateMessageHandler, IPlayerComponent
    {
        #region Designer Parameters

        /// <summary>
        /// Each PropertyBagName constant is the key used both by CreateProperty and by GetProperty
        /// in InitializePropertyBag. Changing one changes which bag entry its paired field binds
        /// to.
        /// </summary>
        public const string PropertyBagNameIdleRightAnimation = "CHopMonster IdleRight Animation";
        /// <summary>
        /// Each paired Property field stays null until InitializePropertyBag has found a property
        /// bag and bound it.
        /// </summary>
        public Property<ObjectHandle<SpriteAnimation>> idleRightAnimationProperty;

        public const string PropertyBagNameIdleLeftAnimation = "CHopMonster IdleLeft Animation";
        public Property<ObjectHandle<SpriteAnimation>> idleLeftAnimationProperty;

        public const string PropertyBagNameRunningRightAnimation = "CHopMonster Run Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> runRightAnimationProperty;

        public const string PropertyBagNameRunningLeftAnimation = "CHopMonster Run Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> runLeftAnimationProperty;

        public const string PropertyBagNameJumpingRightAnimation = "CHopMonster Jump Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> jumpRightAnimationProperty;

        public const string PropertyBagNameJumpingLeftAnimation = "CHopMonster Jump Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> jumpLeftAnimationProperty;

        public const string PropertyBagNameDashingRightAnimation = "CHopMonster Dash Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> dashingRightAnimationProperty;

        public const string PropertyBagNameDashingLeftAnimation = "CHopMonster Dash Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> dashingLeftAnimationProperty;

        public const string PropertyBagNameStaggerRightAnimation = "CHopMonster Stagger Right Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerRightAnimationProperty;

        public const string PropertyBagNameStaggerLeftAnimation = "CHopMonster Stagger Left Animation";
        public Property<ObjectHandle<SpriteAnimation>> staggerLeftAnimationProperty;

        /// <summary>
        /// The projectile slot holds a prefab handle rather than an animation. It and the two shoot
        /// animation fields are private, unlike the other slots.
        /// </summary>
        public const string PropertyBagNameProjectileObject = "CHopMonsterrProjectTileObjectProperty";
        private Property<ObjectHandle<PrefabWrapper>> projectileObject;

        public const string PropertyBagNameShootRightAnimation = "CHopMonster Shoot Right Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootRightAnimationProperty;

        public const string PropertyBagNameShootLeftAnimation = "CHopMonster ShootLeft Animation";
        private Property<ObjectHandle<SpriteAnimation>> shootLeftAnimationProperty;

        #endregion
        #region Instance members
        /// <summary>
        /// Set true by LevelStart and false by LevelEnd.
        /// </summary>
        bool gameRunning = false;
        public List<State> States = new List<State>();

        /// <summary>
        /// Update calls this only through a null-conditional call, so while it is unassigned the
        /// per-frame state step does nothing.
        /// </summary>
        StateMachine StateMachine;

        /// <summary>
        /// Holds the parent layer of this entity's tile. It is looked up once, on the first frame
        /// Update gets past the property bag check.
        /// </summary>
        ObjectHandle<CTileMapLayer> layerReference;

        /// <summary>
        /// Guards InitializePropertyBag so the slots are created only once, even though both
        /// OnAdded and Update call it.
        /// </summary>
        bool propertyBagInitialized = false;
        /// <summary>
        /// Update checks this before calling InitializeStates.
        /// </summary>
        bool statesInitialized = false;
        ObjectHandle<CPropertyBag> propBag;
        public CRigidBody rigidBody;
        public bool onGround;

        /// <summary>
        /// Kept apart from CurrentDirection, which defaults to (-1, 0) rather than (1, 0).
        /// </summary>
        public Vector2 facingDirection = new Vector2(1, 0);

        #endregion
        #region Property Constructors
        /// <summary>
        /// Key under which InitializeProperties registers the direction property on this component.
        /// </summary>
        public const string PropertyNameCurrentDirection = "TEMPMonsterCurrentDirection";
        private PropertyMetadata<Vector2> CurrentDirectionMetadata;

        public Property<Vector2> CurrentDirectionProperty;
        /// <summary>
        /// Reads and writes go through CurrentDirectionProperty. That field is assigned in
        /// InitializeProperties, so this property cannot be used before then.
        /// </summary>
        public Vector2 CurrentDirection
        {
            get => CurrentDirectionProperty.Value;
            set => CurrentDirectionProperty.Value = value;
        }

        #endregion
        #region Construction and Initialization
        public HopStateMonster(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Runs the base setup first, then registers the direction property with a default of (-1,
        /// 0) and binds the field to it.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            this.CurrentDirectionMetadata = this.CreateProperty<Vector2>(HopStateMonster.PropertyNameCurrentDirection, "category", "description", true, string.Empty,
                 new Vector2(-1, 0));
            // GetProperty takes the metadata returned by CreateProperty, so the create call must
            // come first.
            this.CurrentDirectionProperty = this.GetProperty<Vector2>(this.CurrentDirectionMetadata, false);
        }

        /// <summary>
        /// Tries the bag setup as soon as the component joins an entity. If that entity has no bag
        /// yet, Update retries every frame.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }


        private void InitializePropertyBag()
        {
            if(!propertyBagInitialized)
            {
                // Looks up the bag on the owning entity; a null handle means the entity has no bag
                // component.
                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();
                if (this.propBag == null)
                {
                    // Returns without setting propertyBagInitialized, so a later call from Update
                    // can try again.
                    return;
                }

                //setup property for idleRightAnimation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameIdleRightAnimation, "", "", true, false, false, default);
                // Every slot follows the same three steps. CreateProperty registers the key with a
                // default handle, FriendlyNameMapping sets the label shown for that key, and
                // GetProperty binds the field. The field is bound only after its key has been
                // created.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleRightAnimation] = "Idle Right     ";
                this.idleRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleRightAnimation, false);

                //setup property for idleLeftAnimation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameIdleLeftAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameIdleLeftAnimation] = "Idle Left    ";
                this.idleLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameIdleLeftAnimation, false);


                //Running Right Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameRunningRightAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningRightAnimation] = "Run Right      ";
                this.runRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningRightAnimation, false);

                //Running Left Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameRunningLeftAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameRunningLeftAnimation] = "Run Left      ";
                this.runLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameRunningLeftAnimation, false);

                //Jumping Right Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameJumpingRightAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingRightAnimation] = "Jump Right";
                this.jumpRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingRightAnimation, false);

                //Jumping Left Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameJumpingLeftAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameJumpingLeftAnimation] = "Jump Left";
                this.jumpLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameJumpingLeftAnimation, false);

                //Dashing Right Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameDashingRightAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashingRightAnimation] = "Dash Right";
                this.dashingRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashingRightAnimation, false);

                //Dashing Left Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameDashingLeftAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDashingLeftAnimation] = "Dash Left";
                this.dashingLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDashingLeftAnimation, false);

                //Stagger Right Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameStaggerRightAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerRightAnimation] = "Stagger Right";
                this.staggerRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerRightAnimation, false);

                //Stagger Left Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameStaggerLeftAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameStaggerLeftAnimation] = "Stagger Left";
                this.staggerLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameStaggerLeftAnimation, false);

                //Projectile Object
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(HopStateMonster.PropertyBagNameProjectileObject, "", "", true, false, false, default);
                // Same three steps, but typed as a PrefabWrapper handle instead of an animation.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameProjectileObject] = "Projectile       ";
                this.projectileObject = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameProjectileObject, false);

                //Shoot Right Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameShootRightAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootRightAnimation] = "Shoot Right   ";
                this.shootRightAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootRightAnimation, false);

                //Shoot Left Animation
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(HopStateMonster.PropertyBagNameShootLeftAnimation, "", "", true, false, false, default);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameShootLeftAnimation] = "Shoot Left   ";
                this.shootLeftAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameShootLeftAnimation, false);

                // Health starts at 5. Update copies this value into playerStartingHealth when
                // Update is the caller that finds the bag.
                this.health = 5;

                // Fetches the same component again, leaving propBag pointing at the bag whose
                // slots were just created.
                propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

                // Set last, so a return from the missing-bag branch leaves the flag false.
                propertyBagInitialized = true;
            }
            
        }

        private void InitializeStates()
        {
            

        }

        #endregion
        #region Update and Helpers

        private void updateDirection(IInputSystem input)
        {

           

        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // A null propBag means setup has not yet succeeded. The method retries, and skips the
            // rest of the frame until a bag appears.
            if(propBag == null)
            {
                this.InitializePropertyBag();
                if(propBag == null)
                {
                    return;
                }
                else
                {
                    // Reached only when this call found the bag, so the starting health recorded
                    // is the 5 just set.
                    playerStartingHealth = this.health;
                }
                
            }
            // Nothing here sets statesInitialized, so InitializeStates is called on every frame
            // while the flag stays false.
            if(!statesInitialized)
            {
                InitializeStates();
            }
            if(layerReference == null)
            {
                // Requires the entity to have a CTileMapTile component. Its ParentLayer is cached,
                // so the lookup runs only while layerReference is null.
                layerReference = this.EntityHandle.Ref.GetComponent<CTileMapTile>().Ref.ParentLayer;
            }

            //go through state machine
            this.StateMachine?.Update(time);
        }

        public void LevelStart()
        {
            gameRunning = true;
        }
        public void LevelEnd()
        {
            gameRunning = false;
        }

        /// <summary>
        /// playerStartingHealth is assigned only in Update. health stays 0 until
        /// InitializePropertyBag sets it to 5.
        /// </summary>
        public float playerStartingHealth;
        public float health = 0;
        public void GoToStaggerState(Vector2 contactDirection)
        {
            
        }

        StaggerState staggerState;
        #endregion
    }
}

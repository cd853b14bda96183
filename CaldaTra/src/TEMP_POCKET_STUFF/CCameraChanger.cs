using System;
using System.Linq;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Physics;


namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// This component is used to control the camera when the player runs in to it.
    /// </summary>
    public class CCameraChanger : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// Components are built with a system provider so they can reach engine systems such as the
        /// asset cache during play.
        /// </summary>
        public CCameraChanger(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            // Creating the properties here means the editor sees them as soon as the component is
            // added, before the first Update.
            InitializePropertyBag();

        }
        //This is used for adding to the property bag.
        public const string PropertyNameWidgetAnimation = "CameraChangerWidgetAnimation";
        public const string PropertyNameRuntimeAnimation = "CameraChangerRuntimeAnimation";
        public const string PropertyNameZoomLevel = "CameraChangeZoomLevel";
        public const string PropertyNameZoomSpeed = "CameraChangeZoomSpeed";
        /// <summary>
        /// Stays null until InitializePropertyBag runs, and Update uses that null to retry
        /// initialization.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        private Property<ObjectHandle<SpriteAnimation>> widgetAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> runtimeAnimationProperty;
        private Property<float> cameraZoomLevel;
        private Property<float> cameraZoomSpeed;
        private bool collisionRegistered;
        private ObjectHandle<CTransform> transform;
        private bool propertyBagInitialized = false;
        private bool gameRunning = false;

        /// <summary>
        /// Camera references are looked up only on the first player touch, so they stay null until
        /// then and the zoom step needs them.
        /// </summary>
        private Camera2D accessCamera;

        private ObjectHandle<CGameOverlayStateManager> overlaymanager;

        private ObjectHandle cuimanager;

        private ObjectHandle<CUIManager> castedCUIManager;

        private C2DFollowingCamera theUIFollowCameraComponent;

        /// <summary>
        /// Once true it is never reset here, so only the first player touch starts a zoom.
        /// </summary>
        bool timetozoom = false;

        private int newHeight;

        private int newWidth;
        /// <summary>
        /// This function creates all the properties used in this component and places it in a property bag so it can be saved and loaded.
        /// </summary>
        public void InitializePropertyBag()
        {
            //Only do the following if it hasn't been initialized yet.
            if (!propertyBagInitialized)
            {
                //Use the property bag component to create properties that you want to be saved.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                //Now that I have a reference to it I use the CreateProperty function that takes primitive types to create new properties.
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameRuntimeAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameWidgetAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<float>(PropertyNameZoomLevel, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<float>(PropertyNameZoomSpeed, "", "", true, false, false, 1f);




                //This is used to adjust the titling for the property when it's displayed
                propBag.Ref.FriendlyNameMapping[PropertyNameWidgetAnimation] = "Widget Sprite      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameRuntimeAnimation] = "Leave Blank      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameZoomLevel] = "Zoom Level";
                propBag.Ref.FriendlyNameMapping[PropertyNameZoomSpeed] = "Zoom Speed";


                propBag.Ref.ToolTipMapping[PropertyNameZoomLevel] = "This is the distance the camera is from the player. 1 is the normal distance. 0.5 is twice as close. 2 is twice as far away.";
                propBag.Ref.ToolTipMapping[PropertyNameZoomSpeed] = "This is how fast the camera will zoom to the new zoom level.";

                //This retreives the properties so I can use the values on them on the actual component.
                runtimeAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameRuntimeAnimation, false);
                widgetAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameWidgetAnimation, false);
                cameraZoomLevel = propBag.Ref.GetProperty<float>(PropertyNameZoomLevel, false);
                cameraZoomSpeed = propBag.Ref.GetProperty<float>(PropertyNameZoomSpeed, false);
            }

            //Let everyone know the property bag has been initialized.
            propertyBagInitialized = true;

            // These lookups run on every call, even after the properties already exist, so the
            // transform and widget animation are refreshed.
            transform = EntityHandle.Ref.GetComponent<CTransform>();

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (animator != null)
            {
                // An unset or dangling animation handle is skipped so the entity keeps whatever
                // the animator already shows.
                if (widgetAnimationProperty.Value != null && widgetAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(widgetAnimationProperty.Value.Ref);
                    animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);

                }
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // If the property bag was missing when the component was added, this retries each
            // frame and skips the rest of Update until it exists.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }

            // The collider may be attached after this component, so the handler is subscribed on
            // the first frame one exists and only once.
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


            if (gameRunning)
            {

                // This restarts the runtime animation every frame while the level runs, and it
                // is skipped when the runtime property holds no valid handle.
                if (animator != null && runtimeAnimationProperty.Value != null && runtimeAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.StartAnimation(runtimeAnimationProperty.Value.Ref, false, true, false, false, false);
                }

                // Zoom stuff

                if (timetozoom)
                {
                    // A positive difference means zooming out toward a larger level, and a
                    // negative one means zooming in.
                    float zoomdifference = cameraZoomLevel.Value - accessCamera.zoomLevelProperty.Value;
                    float zoomdistance = Math.Abs(zoomdifference);
                    float zoomamount = cameraZoomSpeed.Value * (float)time.ElapsedGameTime.TotalSeconds;
                    float distancetohitmax = 2;
                    float distancetohitmin = 0f;
                    // The step is scaled by how far away the target is, capped at a distance of 2.
                    // For example, a gap of 0.5 gives 0.25 of the full speed and a gap of 3 gives
                    // 1.0, so the zoom slows as it nears the target.
                    float topercent = Math.Min(zoomdistance, distancetohitmax) / (distancetohitmax - distancetohitmin);

                    // Eased animation value.
                    float easedAnimation = (float)CaldaTra.Engine.Properties.Animation.EasingFunctions.Interpolate(topercent, CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.Linear);
                    zoomamount *= easedAnimation;
                    if (zoomdifference < 0)
                    {
                        // Flips the step so the zoom moves toward the target whichever side it is
                        // on.
                        zoomamount *= -1;
                    }

                    // Within 0.05 of the target the changer removes its own entity, but this
                    // frame's step is still applied below.
                    if (zoomdistance < 0.05)
                    {
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    }

                    accessCamera.zoom(accessCamera.zoomLevelProperty.Value + zoomamount);
                }

            }

        }

        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            //This is making it so that only the player can use the zoom change and no other entities.

           ObjectHandle<PlatformingPlayer> playersidecheck = e.CollidedEntity.GetComponent<PlatformingPlayer>();
           ObjectHandle<CShootingPlayer_V2> playertopdowncheck = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();
           ObjectHandle<CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.StatePlayer> playerframebyframecheck = e.CollidedEntity.GetComponent<CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.StatePlayer>();
           ObjectHandle<CRunningPlayer> playerinfinitecheck = e.CollidedEntity.GetComponent<CRunningPlayer>();
           ObjectHandle<CFlyingPlayer> playerflyingcheck = e.CollidedEntity.GetComponent<CFlyingPlayer>();
           ObjectHandle<CRPGPlayer_SpriteBased> playerrpgspritebasedcheck = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();
           ObjectHandle<CMazePlayer> playermazecheck = e.CollidedEntity.GetComponent<CMazePlayer>();
            ObjectHandle<CRPGPlayer> playerrpgweirdcheck = e.CollidedEntity.GetComponent<CRPGPlayer>();







            if ((playersidecheck != null && playersidecheck.ReferenceIsValid) || (playertopdowncheck != null && playertopdowncheck.ReferenceIsValid) || (playerinfinitecheck != null && playerinfinitecheck.ReferenceIsValid) || (playerflyingcheck != null && playerflyingcheck.ReferenceIsValid) || (playerrpgspritebasedcheck != null && playerrpgspritebasedcheck.ReferenceIsValid) || (playermazecheck != null && playermazecheck.ReferenceIsValid) || (playerrpgweirdcheck != null && playerrpgweirdcheck.ReferenceIsValid) || playerframebyframecheck != null && playerframebyframecheck.ReferenceIsValid)

            {
                if (!timetozoom)
                {
                    // Uses a 32 by 18 base scaled by the zoom level. For example, a level of 2
                    // gives 64 by 36.
                    newHeight = (int)(18 * cameraZoomLevel.Value);
                    newWidth = (int)(32 * cameraZoomLevel.Value);

                    CameraBase cbc = systemProvider.GetSystem<IEngineSystem>().Engine.Camera;

                    accessCamera = cbc.EntityHandle.Ref.GetComponent<Camera2D>().Ref;

                    //Finds component overlaymanager in engine
                    overlaymanager = systemProvider.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>();

                    //Finds the UI manager in the active scene.
                    cuimanager = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref.FindComponentOfBaseType<CUIManager>();

                    // The following camera is only looked up when the scene contains a valid
                    // CUIManager.
                    castedCUIManager = cuimanager as ObjectHandle<CUIManager>;

                    if (castedCUIManager != null && castedCUIManager.ReferenceIsValid)
                    {
                        theUIFollowCameraComponent = castedCUIManager.Ref.EntityHandle.Ref.GetComponent<C2DFollowingCamera>().Ref;
                    }

                    timetozoom = true;

                }

            }



        }

        public Vector2 getPosition()
        {
            if (transform != null)
            {
                // Position is scaled by 100, so a transform at (1.5, 2) reports (150, 200).
                return new Vector2(transform.Ref.Position.X*100, transform.Ref.Position.Y*100);
               
            }
            // Falls back to a fixed point when no transform has been cached yet.
            return new Vector2(100f, 100f);
            
        }





        /// <summary>
        /// The runtime animation and zoom only run between LevelStart and LevelEnd.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        public void LevelEnd()
        {
            gameRunning = false;
        }

    }
}

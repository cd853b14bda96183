using System;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Audio;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Entities;

using CaldaTra;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using System;
using Microsoft.Xna.Framework;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// component representing a waypoint for enemies in a ''tower defense''
    /// </summary>
    public class CWaypointBehavior : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// the name for the widget animation
        /// </summary>
        public const string PropertyNameWidgetAnimation = "TowerDefenseManagerWidgetAnimation";
        /// <summary>
        /// the name for the runtime animation
        /// </summary>
        public const string PropertyNameRuntimeAnimation = "TowerDefenseManagerRuntimeAnimation";

        /// <summary>
        /// the property bag for the waypoint
        /// </summary>
        ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// the widget animation for the waypoint
        /// </summary>
        Property<ObjectHandle<SpriteAnimation>> widgetAnimationProperty;
        /// <summary>
        /// the runtime animation for the waypoint
        /// </summary>
        Property<ObjectHandle<SpriteAnimation>> runtimeAnimationProperty;
        /// <summary>
        /// the manager's handle
        /// </summary>
        ObjectHandle<CTowerDefenseGameManager> manager = null;
        /// <summary>
        /// whether the waypoint is added
        /// </summary>
        bool addedMyselfAlready = false;
        /// <summary>
        /// transform component handle
        /// </summary>
        ObjectHandle<CTransform> transform;
        /// <summary>
        /// whether the property bag is initialized
        /// </summary>
        bool propertyBagInitialized = false;
        /// <summary>
        /// whether the game is running
        /// </summary>
        bool gameRunning;
        /// <summary>
        /// whether the runtime animation was started for the current level run
        /// </summary>
        bool runtimeAnimationStarted = false;
        
        /// <summary>
        /// The waypoint registers with the manager only while the level is running, which is set by
        /// LevelStart.
        /// </summary>
        public CWaypointBehavior(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        /// <summary>
        /// initialize
        /// </summary>
        /// <param name="Entity"></param>
        public override void OnAdded(EntityBase Entity)
        {
            // The base call must run first so EntityHandle exists before the property bag is read.
            base.OnAdded(Entity);
            InitializePropertyBag();

        }

        /// <summary>
        /// initialize the property bag
        /// </summary>
        public void InitializePropertyBag()
        {

            // Only property creation and binding are guarded; the transform lookup and the widget
            // sprite below run again on every call.
            if (propertyBagInitialized == false)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameRuntimeAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameWidgetAnimation, "", "", true, false, false, null);
                propBag.Ref.FriendlyNameMapping[PropertyNameWidgetAnimation] = "Widget Sprite      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameRuntimeAnimation] = "Leave Blank      ";

                runtimeAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameRuntimeAnimation, false);
                widgetAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameWidgetAnimation, false);
                
            }
            // This is set even when the bag was initialized earlier, and it is placed outside the
            // guard.
            propertyBagInitialized = true;
            transform = EntityHandle.Ref.GetComponent<CTransform>();

            CSpriteAnimator spriteAnimComponent = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            //change the sprites for the waypoints.
            if (spriteAnimComponent != null && widgetAnimationProperty.Value != null && widgetAnimationProperty.Value.ReferenceIsValid)
            {
                spriteAnimComponent.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(widgetAnimationProperty.Value.Ref);
                spriteAnimComponent.StartAnimation(spriteAnimComponent.DefaultAnimation.Ref);
            }
        }
        /// <summary>
        /// update component
        /// </summary>
        /// <param name="time"></param>
        public override void Update(GameTime time)
        {
            base.Update(time);
            CSpriteAnimator spriteAnimComponent = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

            // Update retries initialization while the bag is missing and skips the frame if it is
            // still missing.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                    return;//if it is still null, just don't update
            }
            if (manager == null)
            {
                //find and cache
                manager = EntityHandle.Ref.Engine.FindComponent<CTowerDefenseGameManager>();
            }
            if (gameRunning)
            {

                // Registration repeats every running frame until addWaypoint returns true, so a
                // failed add is retried.
                if (addedMyselfAlready == false && EntityHandle.Ref.GetComponent<CWaypointBehavior>() != null && manager != null)
                {
                    ObjectHandle<CWaypointBehavior> waypointComponent = EntityHandle.Ref.GetComponent<CWaypointBehavior>();
                    addedMyselfAlready = manager.Ref.addWaypoint(waypointComponent);
                }

                 // The runtime animation is started once per level run, when one is set; its label
                 // tells editors to leave it blank.
                 if (runtimeAnimationStarted == false && spriteAnimComponent != null && runtimeAnimationProperty != null && runtimeAnimationProperty.Value != null && runtimeAnimationProperty.Value.ReferenceIsValid)
                 {
                     spriteAnimComponent.StartAnimation(runtimeAnimationProperty.Value.Ref);
                     runtimeAnimationStarted = true;
                 }
            }



        }

        /// <summary>
        /// get position
        /// </summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                // The same ×100 scale as the monster's position, so both share one coordinate
                // space for the 25 unit reach check.
                return new Vector2(transform.Ref.Position.X * 100, transform.Ref.Position.Y * 100);
            }
            // The fallback (100, 100) is returned when no transform was found during
            // initialization.
            return new Vector2(100, 100);
        }

        /// <summary>
        /// start the level
        /// </summary>
        public void LevelStart()
        {
            // LevelStart and LevelEnd only switch the flag that Update checks.
            gameRunning = true;
            runtimeAnimationStarted = false;

        }
        /// <summary>
        /// end the level
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}

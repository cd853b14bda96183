using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Threading;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// The end of a level. When the player reaches it and Next Level names a scene, that scene is
    /// loaded; with Next Level at 0 the player component ends the game itself, showing the end
    /// game text.
    /// </summary>
    public class CFinishLine : CScriptable
    {
        /// <summary>
        /// Finish lines are built with a system provider so they can reach engine systems such as
        /// the asset cache and the threading sync system.
        /// </summary>
        public CFinishLine(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Resetting this makes the next Update subscribe to the collider again after
            // properties are reinitialized.
            collisionRegistered = false;
        }

        bool collisionRegistered = false;
        bool propertyBagInitialized = false;

        /// <summary>
        /// Set once the next scene is queued, so staying on the line does not queue it again.
        /// </summary>
        bool sceneLoadQueued = false;

        //PROPERTY BAGS!!!!!!

        /// <summary>
        /// The same key is used by CTowerDefenseGameManager for its own next level.
        /// </summary>
        public const string PropertyNameSceneToLoad = "CFinishLinePropertyNameSceneToLoad";
        public const string PropertyNameEndGameText = "CFinishLinePropertyNameEndGameText";

        /// <summary>
        /// Asset id of the scene to load; 0 means the level ends the game.
        /// </summary>
        public Property<ulong> sceneToLoadProperty;
        /// <summary>
        /// Shown when the game ends here; the players fall back to "You win!" when it is empty.
        /// </summary>
        public Property<string> endGameTextProperty;

        private ObjectHandle<CPropertyBag> propBag;
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                //Use the property bag component to create properties that you want to be saved.
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ulong>(PropertyNameSceneToLoad, "", "", true, false, false, 0);
                propBag.Ref.FriendlyNameMapping[PropertyNameSceneToLoad] = "Next Level  ";
                propBag.Ref.ToolTipMapping[PropertyNameSceneToLoad] = "The level that starts when the player reaches this line. Leave empty to end the game here.";
                sceneToLoadProperty = propBag.Ref.GetProperty<ulong>(PropertyNameSceneToLoad, false);

                propBag.Ref.CreateProperty<string>(PropertyNameEndGameText, "", "", true, false, false, "");
                propBag.Ref.FriendlyNameMapping[PropertyNameEndGameText] = "End Text  ";
                propBag.Ref.ToolTipMapping[PropertyNameEndGameText] = "The text shown when the game ends at this line.";
                endGameTextProperty = propBag.Ref.GetProperty<string>(PropertyNameEndGameText, false);
            }

            //Let everyone know the property bag has been initialized.
            propertyBagInitialized = true;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            if (!collisionRegistered)
            {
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
            }
        }

        /// <summary>
        /// Only the player counts. The load is queued through the threading sync system rather
        /// than done here, while the physics step is raising its events.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            if (sceneLoadQueued || sceneToLoadProperty == null || sceneToLoadProperty.Value == 0)
            {
                return;
            }

            ObjectHandle player = e.CollidedEntity.GetComponentOfBaseType(typeof(IPlayerComponent));
            if (player == null || !player.ReferenceIsValid)
            {
                return;
            }

            EngineInstance engine = systemProvider.GetSystem<IEngineSystem>().Engine;
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ulong activeSceneId = engine.SceneManager.ActiveScene.Ref.SerializedAssetId;
            ObjectHandle<Scene> oldSceneHandle = assetCache.LoadObject<Scene>(activeSceneId);

            // Loading the scene already active would reload it in place, so that is skipped.
            if (oldSceneHandle.Ref.SerializedAssetId != sceneToLoadProperty.Value)
            {
                sceneLoadQueued = true;
                systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionParameters<Scene, ulong>(HandleLoadToOtherSceneAsync, oldSceneHandle.Ref, sceneToLoadProperty.Value));
            }
        }

        /// <summary>
        /// Unloads the current scene before loading the target, activates it, registers its first
        /// camera, and sends LevelStart to its handlers.
        /// </summary>
        public void HandleLoadToOtherSceneAsync(Scene currentScene, ulong sceneToLoadId)
        {
            EngineInstance engine = systemProvider.GetSystem<IEngineSystem>().Engine;
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            HandleUnloadOldScene(currentScene.Name, currentScene);

            ObjectHandle<Scene> newSceneHandle = assetCache.LoadObject<Scene>(sceneToLoadId);
            string newSceneName = newSceneHandle.Ref.Name;

            engine.AddScene(newSceneName, sceneToLoadId);
            engine.SceneManager.SetActiveScene(newSceneHandle);

            // Takes the first camera found. A scene with no CameraBase component fails here.
            List<ObjectHandle> cameraComponents = newSceneHandle.Ref.FindComponentsOfBaseType<CameraBase>();
            engine.RegisterCamera(cameraComponents[0].BaseRef as CameraBase);

            List<ObjectHandle> gameMsgHandlers = engine.SceneManager.ActiveScene.Ref.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));
            for (int idx = 0; idx < gameMsgHandlers.Count; ++idx)
            {
                (gameMsgHandlers[idx].BaseRef as IGameStateMessageHandler)?.LevelStart();
            }
        }

        private void HandleUnloadOldScene(string sceneName, ISerializableReferenceAsset sceneUnloadId)
        {
            //Unload the scene out of the loaded scene list.
            systemProvider.GetSystem<IEngineSystem>().Engine.UnloadScene(sceneName);

            //Unload assets out of memory
            systemProvider.GetSystem<IAssetCacheSystem>().ForceUnloadAssetAndGroup(sceneUnloadId);

            GC.Collect();
        }
    }
}

/*
 * Button model whose three stored properties describe what a click does: an action label, a target
 * asset id and a text-bound flag. Its click handlers read the id from SceneToLoad, so
 * InitializeProperties must run first; while the id is at its default of 0, loadScene and
 * transitionToScreen both do nothing. loadScene swaps the active game scene and queues the old one
 * for unloading through HandleUnloadOldScene on the threading system. transitionToScreen and
 * transitionBack move within the clicked button's ScreenManager, and none of the handlers marks
 * the input as handled.
 */
using System;
using System.Collections.Generic;
using CaldaTra;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;
using CaldaTra.Engine;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Threading;
using CaldaTra.Engine.Cameras;
using CaldaTra.TEMP_POCKET_STUFF;

namespace CaldaTra.TEMP_POCKET_STUFF.UIModules
{
    public class GenericInGameUIButtonModel : BaseObject
    {

        /// <summary>
        /// "Load Level" is the ButtonAction default set in InitializeProperties.
        /// </summary>
        public const string buttonActionLevel = "Load Level";
        public const string buttonActionLoadSCreen = "Open UI Screen";
        public const string buttonActionCloseScreen = "Close UI Screen";


        #region ButtonActionProperty
        public const string PropertyNameButtonAction = "PropertyNameUIButton_ButtonAction";
        private PropertyMetadata<string> ButtonActionMetaData;
        private Property<string> ButtonActionProperty;
        public string ButtonAction
        {
            get { return ButtonActionProperty.Value; }
            set { ButtonActionProperty.Value = value; }
        }
        #endregion

        #region SceneToLoadProperty
        /// <summary>
        /// Holds a ulong asset id, which loadScene treats as a Scene id and transitionToScreen
        /// treats as a UIScreen id; 0 means no target, and both then return without acting.
        /// </summary>
        public const string PropertyNameSceneToLoad = "PropertyNameUIButton_SceneToLoadID";
        private PropertyMetadata<UInt64> SceneToLoadMetadata;
        private Property<UInt64> SceneToLoadProperty;
        public UInt64 SceneToLoad
        {
            get { return SceneToLoadProperty.Value; }
            set { SceneToLoadProperty.Value = value; }
        }
        #endregion

        #region TextBoundProperty

        public const string PropertyNameTextBound = "PropertyNameUIButton_TextBound";
        private PropertyMetadata<bool> TextBoundMetadata;
        private Property<bool> TextBoundProperty;
        public bool TextBound
        {
            get { return TextBoundProperty.Value; }
            set { TextBoundProperty.Value = value; }
        }

        #endregion


        public GenericInGameUIButtonModel(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        public void loadScene(object sender, ScreenLocationClickedArgs e)
        {
            // Handled is not set, so other click handlers still run after a scene switch.
            if (e.InputSystem.Handled) { return; }


            if (SceneToLoadProperty != null && SceneToLoadProperty.Value != 0)
            {
                EngineInstance game = systemProvider.GetSystem<IEngineSystem>().Engine;
                IAssetCacheSystem assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();

                // The name and id are captured before the switch, because the queued unload needs
                // the old scene's name and the active scene changes below.
                string activeSceneName = game.SceneManager.ActiveScene.Ref.Name;
                UInt64 activeSceneId = game.SceneManager.ActiveScene.Ref.SerializedAssetId;

                // Get the active scene (now old scene) by id and name
                ObjectHandle<Scene> oldSceneHandle = assetCacheSystem.LoadObject<Scene>(activeSceneId);

                // We dont want to switch to the same scene because it will crash since it is the same name
                if (oldSceneHandle.Ref.SerializedAssetId != SceneToLoadProperty.Value)
                {
                    // Unload the old scene
                    systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionParameters<string, ISerializableReferenceAsset>(HandleUnloadOldScene, activeSceneName, oldSceneHandle.BaseRef));

                    // Get the Scene that we want to load by id and name
                    ObjectHandle<Scene> newSceneHandle = assetCacheSystem.LoadObject<Scene>(SceneToLoadProperty.Value);
                    string newSceneName = newSceneHandle.Ref.Name;

                    // Set the new SCene as the active one
                    game.AddScene(newSceneName, SceneToLoadProperty.Value);
                 

                    // SetActiveScene must come before the handler search below, which reads
                    // SceneManager.ActiveScene and would otherwise find the old scene's handlers.
                    game.SceneManager.SetActiveScene(newSceneHandle);
                    // fCameras[0] needs at least one CameraBase component in the new scene, since
                    // an empty list throws ArgumentOutOfRangeException; only the first camera
                    // found is registered.
                    List<ObjectHandle> fCameras = newSceneHandle.Ref.FindComponentsOfBaseType<CameraBase>();

                    //Finds Cameras
                    systemProvider.GetSystem<IEngineSystem>().Engine.RegisterCamera((CameraBase)fCameras[0].BaseRef);

                    //finds all the IGameStageMessageHandlers in the scene.  Could have used SCene.FindComponentsOfInterface<>
                    List<ObjectHandle> gameStateHandlers = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));
                    // Components that fail the "as" cast come out null and are skipped, so
                    // LevelStart reaches only real IGameStateMessageHandler instances.
                    for (int i = 0; i < gameStateHandlers.Count; i++)
                    {
                        ObjectHandle refHandle = gameStateHandlers[i];
                        IGameStateMessageHandler gameStateMessageHandler = refHandle.BaseRef as IGameStateMessageHandler;
                        if (gameStateMessageHandler != null)
                        {
                            //Sends a message to all the IGameStateMessageHandlers
                            gameStateMessageHandler.LevelStart();
                        }
                    }
                    return;
                }
            }
        }

        public void transitionToScreen(object sender, ScreenLocationClickedArgs e)
        {
            // Unlike the overlay model's version, this neither checks the cache's UIScreen ids nor
            // compares against the current top screen before pushing.
            if (e.InputSystem.Handled)
            {
                return;
            }

            if (SceneToLoadProperty != null && SceneToLoadProperty.Value != 0)
            {
                IAssetCacheSystem assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
                ObjectHandle<UIScreen> screenToTransitionTo = assetCacheSystem.LoadObject<UIScreen>(SceneToLoadProperty.Value);
                // Proceeds only when the loaded screen's id matches the requested one; when
                // they differ, nothing happens.
                if (screenToTransitionTo.Ref.SerializedAssetId == SceneToLoadProperty.Value)
                {
                    Button button = (Button)sender;
                    ScreenManager screenManager = button.ScreenManager.Ref;

                    screenManager.TransitionTo(screenToTransitionTo, null, null);
                    return;
                }
            }
        }

        public void transitionBack(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }

            // The cast throws InvalidCastException if sender is not a Button; TransitionBack runs
            // without any id check.
            Button button = (Button)sender;
            ScreenManager screenManager = button.ScreenManager.Ref;
            screenManager.TransitionBack(null, null, true);
        }


        #region UnloadScene
        /// <summary>
        /// Runs through the threaded action registered in loadScene, receiving the old scene's name
        /// and asset reference. It unloads from the engine first, then from the asset cache, and
        /// then forces a full garbage collection.
        /// </summary>
        public void HandleUnloadOldScene(string sceneName, ISerializableReferenceAsset sceneUnloadId)
        {

            systemProvider.GetSystem<IEngineSystem>().Engine.UnloadScene(sceneName);
            systemProvider.GetSystem<IAssetCacheSystem>().ForceUnloadAssetAndGroup(sceneUnloadId);
            GC.Collect();

        }
        #endregion

        #region Overide
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Defaults are "Load Level" for the action, UInt64.MinValue (0) for the scene id, so
            // the handlers ignore the button until an id is set, and false for TextBound.
            ButtonActionMetaData = CreateProperty(PropertyNameButtonAction, "category", "description", true, buttonActionLevel);
            ButtonActionProperty = GetProperty<string>(ButtonActionMetaData);


            SceneToLoadMetadata = CreateProperty(PropertyNameSceneToLoad, "category", "description", true, UInt64.MinValue);
            SceneToLoadProperty = GetProperty<ulong>(SceneToLoadMetadata);
            TextBoundMetadata = CreateProperty(PropertyNameTextBound, "category", "description", true, false);
            TextBoundProperty = GetProperty<bool>(PropertyNameTextBound);
        }
        #endregion
    }
}

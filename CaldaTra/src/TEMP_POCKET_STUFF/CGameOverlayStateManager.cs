using CaldaTra.Engine;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties;
using CaldaTra.TEMP_POCKET_STUFF.ScriptingPropertyWrappers;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Linq;

namespace CaldaTra.TEMP_POCKET_STUFF
{
  /// <summary>
  /// Main handler for the UI Screens. Made to be the main page of the game.
  /// </summary>
  public class CGameOverlayStateManager : ComponentBase, IGameStateMessageHandler
  {

    #region MANAGED SCREEN MANAGER 

    /// <summary>
    /// Key under which the screen manager handle is registered in InitializeProperties; renaming it
    /// changes which stored value is picked up.
    /// </summary>
    public const string PropertyNameManagedScreenManager = "CGameOverlayStateManager_ManagedScreenManager";

    private PropertyMetadata<ObjectHandle<ScreenManager>> ManagedScreenManagerMetadata;
    private Property<ObjectHandle<ScreenManager>> ManagedScreenManagerProperty;
    public ObjectHandle<ScreenManager> ManagedScreenManager
    {
      get
      {
        return this.ManagedScreenManagerProperty.Value;
      }
      set
      {
        this.ManagedScreenManagerProperty.Value = value;
      }
    }

    #endregion

    #region BACKGROUND AUDIO

    public const string PropertyNameBackgroundAudio = "CGameOverlayStateManager_BackgroundAudio";

    private PropertyMetadata<AudioClipToPlayScriptProperty> BackgroundAudioMetaData;
    public Property<AudioClipToPlayScriptProperty> BackgroundAudioProperty;
    public AudioClipToPlayScriptProperty BackgroundAudio
    {
      get
      {
        return this.BackgroundAudioProperty.Value;
      }
      set
      {
        this.BackgroundAudioProperty.Value = value;
      }
    }
    #endregion

    #region MANAGED UISCREEN

    public const string PropertyNameManagedUIScreen = "CGameOverlayStateManager_ManagedUIScreen";

    private PropertyMetadata<ObjectHandle<UIScreen>> ManagedUIScreenMetadata;
    private Property<ObjectHandle<UIScreen>> ManagedUIScreenProperty;
    public ObjectHandle<UIScreen> ManagedUIScreen
    {
      get
      {
        return this.ManagedUIScreenProperty.Value;
      }
      set
      {
        this.ManagedUIScreenProperty.Value = value;
      }

    }
    #endregion

    //BusyFlags
    private bool isTransitioningToNewScene = false;

    //runtime variables
    private PlayingAudioClip currentPlayingAudio;

    public CGameOverlayStateManager(ISystemProvider systemProvider) : base(systemProvider)
    {

    }

    /// <summary>
    /// Converts the raw assets to cache handles; screenToManage may be null, leaving
    /// ManagedUIScreen unset until LevelStart resolves one from metadata.
    /// </summary>
    public CGameOverlayStateManager(ScreenManager screenManager, UIScreen screenToManage, ISystemProvider systemProvider) : base(systemProvider)
    {
      var threadedHandleManager = systemProvider.GetSystem<IAssetCacheSystem>();

      this.ManagedScreenManager = threadedHandleManager.RequestHandleForAsset(screenManager);

      if (screenToManage != null)
        this.ManagedUIScreen = threadedHandleManager.RequestHandleForAsset(screenToManage);
    }

    public override void InitializeProperties()
    {
      base.InitializeProperties();

      // YOU "MAKE" THE PROP AVAILABLE TO THE CONTROL BY ADDING IT AND OVERRIDING INITPROPS

      this.ManagedScreenManagerMetadata = this.CreateProperty<ObjectHandle<ScreenManager>>(PropertyNameManagedScreenManager, "category", "description", true, null);
      this.ManagedScreenManagerProperty = this.GetProperty<ObjectHandle<ScreenManager>>(this.ManagedScreenManagerMetadata, false);

      this.ManagedUIScreenMetadata = this.CreateProperty<ObjectHandle<UIScreen>>(PropertyNameManagedUIScreen, "category", "description", true, null);
      this.ManagedUIScreenProperty = this.GetProperty<ObjectHandle<UIScreen>>(this.ManagedUIScreenMetadata, false);

      this.BackgroundAudioMetaData = this.CreateProperty<AudioClipToPlayScriptProperty>(PropertyNameBackgroundAudio, "category", "description", true, null);
      this.BackgroundAudioProperty = this.GetProperty<AudioClipToPlayScriptProperty>(this.BackgroundAudioMetaData, false);
    }
    
    /// <summary>
    /// If the managed screen is already on top of the screen stack, only input is re-enabled, so
    /// music is not restarted and no second transition is pushed.
    /// </summary>
    public void LevelStart()
    {
      if (ManagedUIScreen != null && ManagedScreenManager.Ref.AllScreens.Count != 0 && ManagedScreenManager.Ref.AllScreens.Last().SerializedReferenceId == ManagedUIScreen.SerializedReferenceId)
      {
        enableButtonInput();
        return;
      }

      //update the background audio if it has been set
      if (this.BackgroundAudioProperty != null && this.BackgroundAudio != null && this.BackgroundAudio.ClipToPlay != null)
      {
        var audioSystem = systemProvider.GetSystem<IAudioManagerSystem>();
        currentPlayingAudio = audioSystem.PlayAudioClip(this.BackgroundAudio.ClipToPlay.ReferencedAsset, this.BackgroundAudio.Loop, false);
      }

      LoadLevelUIScreen();

      // ManagedScreenManager is dereferenced above without a null check, so this guard only
      // protects the transition itself; with no screen to manage nothing is shown.
      if (ManagedScreenManager != null && ManagedUIScreen != null)
      {
        ManagedScreenManager.Ref.TransitionTo(ManagedUIScreen, null, null);
        ManagedScreenManager.Ref.RequestMeasure();
      }

      enableButtonInput();
    }

    /// <summary>
    /// Sets ManagedUIScreen to the screen the level shows: the game's default screen for the
    /// level's type, from the game metadata (a UI level keeps its own). The UI editor opened on a
    /// level edits this screen.
    /// </summary>
    public void LoadLevelUIScreen()
    {
      //determine if changing UIScreens par game 
      var sceneId = this.EntityHandle.Ref.ParentScene.SerializedReferenceId;
      var toolsSys = systemProvider.GetSystem<IEditorToolsSystem>();
      var sceneToolAssetState = toolsSys.GetToolWithAssetState<SceneTool>(sceneId);
      string templateType = string.Empty;
      if(sceneToolAssetState != null)
      {
        templateType = sceneToolAssetState.GetSceneType();
      }
      if (string.IsNullOrEmpty(templateType))
      {
        //check game metadata
        var metaDataSys = systemProvider.GetSystem<IGameMetadataSystem>();
        string metadataValue = string.Empty;
        if (metaDataSys.TryGetMetadataValue("GameTemplateType", out metadataValue))
        {
          if(!string.IsNullOrEmpty(metadataValue))
            templateType = metadataValue;
        }
      }

      if (!string.IsNullOrEmpty(templateType))
      {
        string uiScreenIdKeyName = string.Empty;
        // Tower defense and endless runner map to their own default screen keys; "UIScreenType"
        // maps to no key, so the screen set on the component is kept.
        if (string.Equals(templateType, "TowerDefenseGameType"))
        {
          uiScreenIdKeyName = "UIDefaultTowerDefenseScreenID";
        }
        else if (string.Equals(templateType, "EndlessRunnerGameType"))
        {
          uiScreenIdKeyName = "UIDefaultRunnerScreenID";
        }
        else if(!string.Equals(templateType, "UIScreenType"))
        {
          uiScreenIdKeyName = "UIScreenID";
        }
        //try to get the id and load it
        ulong uiScreenId;
        if (!string.IsNullOrEmpty(uiScreenIdKeyName) && systemProvider.GetSystem<IGameMetadataSystem>().TryGetMetadataUlong(uiScreenIdKeyName, out uiScreenId))
        {
          // An id of 0 is treated as unset and keeps the current ManagedUIScreen.
          if (uiScreenId != 0)
          {
            var newUiScreen = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<UIScreen>(uiScreenId);
            this.ManagedUIScreen = newUiScreen;
          }
        }
      }
    }

    /// <summary>
    /// Order matters: audio stops first, the screen is popped, then a handle the unload left
    /// invalid is reloaded by its id so the next LevelStart can use it.
    /// </summary>
    public void LevelEnd()
    {
      if (currentPlayingAudio != null)
      {
        currentPlayingAudio.Stop();
        currentPlayingAudio = null;
      }

      ManagedScreenManager.Ref.TransitionBack(null, null, true);

      if (ManagedUIScreen != null && !ManagedUIScreen.ReferenceIsValid)
      {
        ManagedUIScreen = systemProvider.GetSystem<IAssetCacheSystem>().LoadObject<UIScreen>(ManagedUIScreen.SerializedReferenceId);
      }

      disableButtonInput();
    }

    /// <summary>
    /// The busy flag is cleared once the scheduled transition has run, so calls made while one is
    /// pending are ignored.
    /// </summary>
    public void TransitionToNewScene(ulong newSceneId)
    {
      if (isTransitioningToNewScene) return;

      isTransitioningToNewScene = true;
      //This is heavy weight
      //ConCurrentModification error occurs with direct call
      //Must schedule this action to a worker thread to be performed next frame
      systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(() =>
      {
        HandleTransitionToNewScene(newSceneId);
        isTransitioningToNewScene = false;
      }));

    }

    /// <summary>
    /// Reloading the scene that is already loaded does nothing. Handlers in the old scene get
    /// LevelEnd before it is unloaded, and handlers in the new active scene get LevelStart only
    /// after the scene and its camera are registered.
    /// </summary>
    private void HandleTransitionToNewScene(ulong sceneToLoadId)
    {
      var oldScene = EntityHandle.Ref.ParentScene.Ref;
      if (oldScene.SerializedAssetId != sceneToLoadId)
      {
        //load the new scene
        var engineInstance = systemProvider.GetSystem<IEngineSystem>().Engine;
        var cacheSys = systemProvider.GetSystem<IAssetCacheSystem>();
        var newScene = cacheSys.LoadObject<Scene>(sceneToLoadId);
        if (newScene != null)
        {
          //All objects that are handling Game states should exist in the current scene
          var currentSceneGameStateHandlers = oldScene.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));
          for (int i = 0; i < currentSceneGameStateHandlers.Count; i++)
          {
            var comp = currentSceneGameStateHandlers[i];
            var gameStateHandler = comp.BaseRef as IGameStateMessageHandler;
            if (gameStateHandler != null)
            {
              gameStateHandler.LevelEnd();
            }
          }

          //unload the old scene
          HandleUnloadOldScene(oldScene.Name, oldScene);

          engineInstance.AddScene(newScene.Ref.Name, sceneToLoadId);
          engineInstance.SceneManager.SetActiveScene(newScene);
          //As when SceneManager loads a new scene from a file, we must register the new camera
          var camsInScene = newScene.Ref.FindComponentsOfBaseType<CameraBase>();
          // Takes the first camera found; a scene with no camera throws here.
          systemProvider.GetSystem<IEngineSystem>().Engine.RegisterCamera(camsInScene[0].BaseRef as CameraBase);

          // Searches the active scene set just above, so this instance, which belonged to the old
          // scene, is not among the handlers called.
          var currentSceneGameStateHandlers1 = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));

          for (int i = 0; i < currentSceneGameStateHandlers1.Count; i++)
          {
            var comp = currentSceneGameStateHandlers1[i];
            var gameStateHandler = comp.BaseRef as IGameStateMessageHandler;
            if (gameStateHandler != null)
            {
              gameStateHandler.LevelStart();
            }
          }
        }
      }
    }

    /// <summary>
    /// Unloads the scene from the engine, then evicts its asset group from the cache, then
    /// collects, so the scene's memory can be freed before the next frame.
    /// </summary>
    private void HandleUnloadOldScene(string sceneName, ISerializableReferenceAsset sceneUnloadId)
    {
      systemProvider.GetSystem<IEngineSystem>().
                                Engine.UnloadScene(sceneName);
      var assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
      assetCacheSystem.ForceUnloadAssetAndGroup(sceneUnloadId);
      
      GC.Collect();//force a collection to free the unloaded scene
    }

    /// <summary>
    /// Only direct children of the screen's first child are scanned, and only widgets whose type is
    /// exactly Button; subclasses and nested buttons keep their state.
    /// </summary>
    public void disableButtonInput()
    {
      if (ManagedUIScreen != null && ManagedUIScreen.Ref != null)
      {
        foreach (var widget in ManagedUIScreen.Ref.Children[0].Children)
        {
          if (widget.GetType() == typeof(Button))
          {
            Button button = (Button)widget;
            button.clickedEnabled = false;
          } 
        }
      }
    }

    /// <summary>
    /// Like disableButtonInput this does nothing when ManagedUIScreen or its Ref is null.
    /// </summary>
    public void enableButtonInput()
    {
      if (ManagedUIScreen == null || ManagedUIScreen.Ref == null) return;
      foreach (var widget in ManagedUIScreen.Ref.Children[0].Children)
      {
        if(widget.GetType() == typeof(Button))
        {
          Button button = (Button)widget;
          button.clickedEnabled = true;
        }
      }
    }
  }
}

/*
 * A view model for the level editor screen, which forwards most of its state, events and tasks to
 * a LevelEditorBehaviorModel it builds in its constructor. What it handles itself is navigation.
 * It builds child screens, pushes them through the ScreenManager with integer TransitionIntent
 * codes, and routes the returning intents by code in TransitionReturnedWithIntentResult. It also
 * keeps a layer icon in step with the behavior's current layer. It remembers the intent it was
 * entered with, so crashes during update, draw or play mode can be handed back to the screen that
 * opened the editor. TransitionedToWithIntent must run before any path that writes into that
 * stored intent, and rightSideToolbar must be assigned before createQuickAccessBar is called.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src;
using PocketGameDeveloper.src.LevelPlacementHelpers;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.PlayScreen;
using PocketGameDeveloper.src.UI.Screens.TileEditor;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using NewObjectSelectModel = PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens.NewObjectSelectModel;
using NewObjectSelectScreen = PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens.NewObjectSelectScreen;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Acts as the data context that screens report back to: intents created with this as their
    /// source come back through TransitionReturnedWithIntentResult, and TransitionedToWithIntent
    /// receives the intent that opened the editor.
    /// </summary>
    public class LevelEditorVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
		private readonly ScreenManager screenManager;
		private readonly ISystemProvider systemProvider;
		private readonly IAssetCacheSystem assetCache;
		/// <summary>
		/// Created in the constructor with this instance passed in. It holds the scene, quickbar,
		/// camera and brush state, so every forwarding member below reads and writes it rather than
		/// a copy kept here.
		/// </summary>
		private readonly LevelEditorBehaviorModel behavior;

		/// <summary>
		/// Three layer icons loaded once by special name; SetCurrentLayerImage maps layerTexture1
		/// to "Front Layer", layerTexture2 to "Middle Layer" and layerTexture3 to "Back Layer".
		/// </summary>
		private readonly ObjectHandle<SpriteImage> layerTexture1;
		private readonly ObjectHandle<SpriteImage> layerTexture2;
		private readonly ObjectHandle<SpriteImage> layerTexture3;
		/// <summary>
		/// Backing field for CurrentLayerImage; assign through the property so the change
		/// notification is raised.
		/// </summary>
		private ObjectHandle<SpriteImage> currentLayerImage;

		/// <summary>
		/// Set only by TransitionedToWithIntent. Crash paths return this intent to the previous
		/// screen; the update and draw handlers fall back to a new code 79 intent when it is null,
		/// but the play mode error branches write into it directly.
		/// </summary>
		private TransitionIntent sourceIntent;
		/// <summary>
		/// Cleared at the start of every update and set when the update throws, so that frame's
		/// draw is skipped.
		/// </summary>
		private bool crashHappenedInUpdate;

		#region Event handlers
		/// <summary>
		/// Each of these events forwards add and remove straight to the behavior's event of the
		/// same name, so handlers are attached to the behavior and are raised by it, not by this
		/// class.
		/// </summary>
		public event EventHandler PropertyChanged_CurrentScene
		{
			add
			{
				behavior.PropertyChanged_CurrentScene += value;
			}
			remove
			{
				behavior.PropertyChanged_CurrentScene -= value;
			}
		}
		public event EventHandler PropertyChanged_AvailableEntities
		{
			add
			{
				behavior.PropertyChanged_AvailableEntities += value;
			}
			remove
			{
				behavior.PropertyChanged_AvailableEntities -= value;
			}
		}
		public event EventHandler PropertyChanged_ToolbarEntities
		{
			add
			{
				behavior.PropertyChanged_ToolbarEntities += value;
			}
			remove
			{
				behavior.PropertyChanged_ToolbarEntities -= value;
			}
		}
		public event EventHandler PropertyChanged_SelectedAvailableEntity
		{
			add
			{
				behavior.PropertyChanged_SelectedAvailableEntity += value;
			}
			remove
			{
				behavior.PropertyChanged_SelectedAvailableEntity -= value;
			}
		}
		public event EventHandler PropertyChanged_BrushType
		{
			add
			{
				behavior.PropertyChanged_BrushType += value;
			}
			remove
			{
				behavior.PropertyChanged_BrushType -= value;
			}
		}
		public event EventHandler PropertyChanged_SceneDirty
		{
			add
			{
				behavior.PropertyChanged_SceneDirty += value;
			}
			remove
			{
				behavior.PropertyChanged_SceneDirty -= value;
			}
		}
		/// <summary>
		/// Raised only from HandleReturnWithIntent, with the edited AvailableEntityVM as sender and
		/// null event args.
		/// </summary>
		public event EventHandler OnAvailableEntitySpriteChanged;

		#endregion

		#region Properties

		public bool TwoFingerGuestureHappened { get; internal set; }
		/// <summary>
		/// Container for the quick access bar. The object-picker return removes its child at index
		/// 2 before adding a rebuilt bar, so the bar is expected to be its third child.
		/// </summary>
		public UIControl rightSideToolbar { get; set; }
		public ObjectHandle<SpriteImage> CurrentLayerImage
		{
			get { return currentLayerImage; }
			// Raises the notification on every assignment, including when the same image is
			// assigned again.
			private set
			{
				currentLayerImage = value;
				NotifyPropertyChange(nameof(CurrentLayerImage));
			}
		}

		/// <summary>
		/// The members from here to the end of the region pass through to the behavior and store
		/// nothing in this class.
		/// </summary>
		public LevelEditorBehaviorModel Behavior => behavior;

		public bool sceneDirty => behavior.sceneDirtyState;

		public ISystemProvider LoadedGameEngine 
		{ 
			get => behavior.LoadedGameEngine; 
			set => behavior.LoadedGameEngine = value; 
		}

		public QuickAccessEntityVM quickmodel => behavior.quickmodel;
		public ObjectHandle<Scene> CurrentScene => behavior.CurrentScene;

		public List<AvailableEntityVM> AvailableEntities => behavior.AvailableEntities;

		public AvailableEntityVM SelectedAvailableEntity=> behavior.SelectedAvailableEntity;

		public LoadedGameEngineRenderStateManager GameEngineRenderStateManager
		{
			get { return behavior.GameEngineRenderStateManager; }
			set { behavior.GameEngineRenderStateManager = value; }
		}

		public LoadedGameManagerModel loadedGame => behavior.loadedGame;

		// Render Stuff
		public ObjectHandle<STexture> RenderTargetTexture => behavior.RenderTargetTexture;
		public int RenderTargetId => behavior.RenderTargetId;

		// Camera Stuff
		public ObjectHandle<Camera2D> EditorCamera => behavior.EditorCamera;

		// Placement Helper
		public ILevelPlacementHelper PlacementHelper => behavior.PlacementHelper;

		// Build Mode
		public LevelEditorBrushType BrushType => behavior.BrushType;

		public int MaxQuickToolbarItems => behavior.MaxQuickToolbarItems;

		public bool isPrefabs
		{
			get => behavior.isPrefabs;
			set => behavior.isPrefabs = value;
		}
		// GameOverlay Stuff
		public bool EnableFrameByFrame { get => behavior.EnableFrameByFrame; set => behavior.EnableFrameByFrame = value;  }
		public bool loadNextSceneForUIEdit { get => behavior.loadNextSceneForUIEdit; set => behavior.loadNextSceneForUIEdit = value; }
		public bool currentSceneUIEditor { get => behavior.currentSceneUIEditor; set => behavior.currentSceneUIEditor = value; }

		#endregion

		/// <summary>
		/// The asset cache is resolved before the layer icons are loaded from it. The behavior is
		/// created first because every forwarding member depends on it. The icon starts on the
		/// middle layer.
		/// </summary>
		public LevelEditorVM(ScreenManager screenManager, ISystemProvider systemProvider)
		{
			this.screenManager = screenManager;
			this.systemProvider = systemProvider;
			this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			behavior = new LevelEditorBehaviorModel(this, screenManager, systemProvider);

			layerTexture1 = assetCache.LoadAssetBySpecialName<SpriteImage>("layer1");
			layerTexture2 = assetCache.LoadAssetBySpecialName<SpriteImage>("layer2");
			layerTexture3 = assetCache.LoadAssetBySpecialName<SpriteImage>("layer3");
			CurrentLayerImage = layerTexture2;
		}

		#region Task level operations And SubTasks

		// Load Stuff

		public Task LoadGameAndScenePicker(string gameFolderName, ITaskReportingContext reporting) => behavior.LoadGameAndScenePicker(gameFolderName, reporting);
		
		public Task LoadGameAndDefaultScene(string gameFolderName, ITaskReportingContext reporting) => behavior.LoadGameAndDefaultScene(gameFolderName, reporting);

		public Task CreateAndLoadNewGameFromGameTemplate(string newGameFolderName, AssetPackageItem gameTemplate, ITaskReportingContext reporting) 
			=> behavior.CreateAndLoadNewGameFromGameTemplate(newGameFolderName, gameTemplate, reporting);

		public Task CreateAndLoadNewGameFromImport(AssetPackageItem gameTemplate, ITaskReportingContext reporting) => behavior.CreateAndLoadNewGameFromImport(gameTemplate, reporting);

		/// <summary>
		/// Opens the scene picker on a new screen with SCENE_PICKER_INPUT_ID, and its result is
		/// handled in TransitionReturnedWithIntentResult. The model gets a back reference to this
		/// view model. The method only requests the transition and completes synchronously.
		/// </summary>
		public async Task loadPicker()
		{
			var scenepickerModel = new ScenePickerModel(this.loadedGame, systemProvider);
			scenepickerModel.levelEditorModel = this;
			var slideScreen = new ScenePickerScreen(scenepickerModel, systemProvider);
			slideScreen.DataContext = scenepickerModel;
			var nextScreen = screenManager.ActivateNewScreen();
			nextScreen.Ref.AddChild(slideScreen);
			var intent = new TransitionIntent((int)LevelEditorPageConstants.SCENE_PICKER_INPUT_ID);
			screenManager.TransitionToWithIntent(nextScreen, null, null, intent);
			await Task.CompletedTask;
		}

		// Play Mode Part Two Stuff
		public Task ReloadCurrentSceneOnReturnFromPlayAsync(ITaskReportingContext reporting) => behavior.ReloadCurrentSceneOnReturnFromPlayAsync(reporting);

		// Flow control
		public Task UnloadLoadedScenesAsync(ITaskReportingContext reporting) => behavior.UnloadLoadedScenesAsync(reporting);
		public Task LoadAndDisplayUIEditScene(ulong screenId, ITaskReportingContext reporting) => behavior.LoadAndDisplayUIEditScene(screenId, reporting);
		public Task LoadAndDisplaySceneAsync(ulong sceneId, ITaskReportingContext reporting) => behavior.LoadAndDisplaySceneAsync(sceneId, reporting);
		public Task SwitchToUIEditSceneForScreen(ulong screenId, ITaskReportingContext reporting) => behavior.SwitchToUIEditSceneForScreen(screenId, reporting);
		public Task SwitchToNewSceneAsync(ulong newSceneId, ITaskReportingContext reporting) => behavior.SwitchToNewSceneAsync(newSceneId, reporting);

		// Quickbar stuff
		public void setSelectedAvailableEntity(AvailableEntityVM toSet) => behavior.setSelectedAvailableEntity(toSet);
		public void setSelectedBrush(LevelEditorBrushType brushType) => behavior.setSelectedBrush(brushType);
		public void AddAllEntitiesInFolderToQuickbar(List<AvailableEntityVM> folderentities) => behavior.AddAllEntitiesInFolderToQuickbar(folderentities);


		public void AddEntityToQuickBar(AvailableEntityVM toAddToToolbar, int index, bool overwrite) => behavior.AddEntityToQuickBar(toAddToToolbar, index, overwrite);

		public void removeEntityFromQuickbar(ulong entityID) => behavior.removeEntityFromQuickbar(entityID);

		public Task SaveSceneAsync(ITaskReportingContext reporting) => behavior.SaveSceneAsync(reporting);
		#endregion

		#region User input

		// Level interaction at point
		public void LevelInteractionClick(Vector2 clickedLocation) => behavior.LevelInteractionClick(clickedLocation);

		// Camera movement
		public void EditorCameraKeyboardMove(Vector2 direction, bool scrollFast) => behavior.EditorCameraKeyboardMove(direction, scrollFast);
		public void EditorCameraDragged(Vector2 dragStart, Vector2 dragEnd) => behavior.EditorCameraDragged(dragStart, dragEnd);
		public void EditorCameraDraggedGuesture(Vector2 dragStart, Vector2 dragEnd) => behavior.EditorCameraDraggedGuesture(dragStart, dragEnd);
		public void SetEditorCameraZoom(float zoomLevel) => behavior.SetEditorCameraZoom(zoomLevel);

		// Build mode toggle
		public void ChangeBrush(LevelEditorBrushType changeTo) => behavior.ChangeBrush(changeTo); 

		// Color background
		public void SetSceneBackgroundColor(Color color) => behavior.SetSceneBackgroundColor(color);

		// Layers
		public void LayerButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			// Another control already consumed this input, so the layer does not change.
			if (e.InputSystem.Handled)
				return;

			// MoveNextLayer returns the new layer's name, or null when nothing changed; on null
			// the input stays unhandled. For example "Back Layer" selects layerTexture3.
			string layer = behavior.MoveNextLayer();
			if (layer == null)
				return;
			e.InputSystem.Handled = true;
			SetCurrentLayerImage(layer);
		}

		/// <summary>
		/// Opens a save-and-quit confirmation with intent 122 and this as source. On success, code
		/// 122 starts the save popup 1005, and the 1005 success branch transitions back from the
		/// ScreenManager carried in that intent's SourceValue.
		/// </summary>
		public void UIResponse_BackClicked(object sender, EventArgs e)
		{
			var screen = new ConfirmActionScreen(systemProvider);
			var askModel = new ConfirmActionVM("Are you sure you want to save and quit?", "saveDiskCheck", systemProvider);
			screen.DataContext = askModel;
			// Uses the sender's own screen manager rather than the field; sender must be a
			// UIControl.
			var nextScreen = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
			nextScreen.Ref.AddChild(screen);
			var intent = new TransitionIntent(122, this);
			((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(nextScreen, null, null, intent);
		}

		public void setMax(int num)
		{
			behavior.setMax(num);
		}

		#endregion

		#region UI Stuff
		/// <summary>
		/// Any exception from the behavior's update is turned into an error intent carrying a
		/// GameCrashedInfo tagged Editor_Update. That intent is sourceIntent if one was stored,
		/// otherwise a new code 79 intent, and it is returned to the previous screen instead of
		/// letting the exception escape.
		/// </summary>
		public void HandleGameUpdate(GameTime gameTime)
		{
			try
			{
				crashHappenedInUpdate = false;
				behavior.HandleGameUpdate(gameTime);
			}
			catch (Exception e)
			{
				crashHappenedInUpdate = true;
				// stop the switch to available entities when the game is crashing updating to the editor window
				var intent = sourceIntent ?? new TransitionIntent(79, this);
				intent.IntentResult = TransitionIntentResult.Error;
				intent.ResultValue = new GameCrashedInfo(LoadedGameEngine, e, GameCrashedInfo.CrashableGameState.Editor_Update);
				screenManager.TransitionBackReturningIntent(intent: intent, resultIsError: true);
			}
		}

		/// <summary>
		/// Skipping the draw after a crashed update keeps it off engine state the update left
		/// partway through. It also stops a second back-transition from being issued for the same
		/// crash.
		/// </summary>
		public void HandleGameDraw(GameTime gameTime)
		{
			if (crashHappenedInUpdate)
				return;

			try
			{
				behavior.HandleGameDraw(gameTime);
			}
			catch (Exception e)
			{
				// Same crash handoff as the update path, tagged Editor_Draw. The update flag is
				// not set here, so the next frame's update still runs.
				var intent = sourceIntent ?? new TransitionIntent(79, this);
				intent.IntentResult = TransitionIntentResult.Error;
				intent.ResultValue = new GameCrashedInfo(LoadedGameEngine, e, GameCrashedInfo.CrashableGameState.Editor_Draw);
				screenManager.TransitionBackReturningIntent(intent: intent, resultIsError: true);
			}

		}
		#endregion

		#region UI response handlers

		/// <summary>
		/// Only a successful code 51 return is acted on, which is the object overview intent built
		/// in goToObjectOverviewForSelected. Its SourceValue must be an AvailableEntityVM and its
		/// ResultValue a bool; either cast throws otherwise. When that bool is true, the entity
		/// refreshes its frame and animation and listeners are told the sprite changed.
		/// </summary>
		public void HandleReturnWithIntent(TransitionIntent result)
		{
			if (result == null)
				return;

			if (result.IntentResult == TransitionIntentResult.Success && result.IntCode == 51)
			{
				var availableEntity = (AvailableEntityVM)result.SourceValue;
				var updateInstances = (bool)result.ResultValue;
				if (updateInstances)
				{
					availableEntity.UpdateFrameAndAnimation();
					OnAvailableEntitySpriteChanged?.Invoke(availableEntity, null);
				}
			}
		}

		/// <summary>
		/// Swaps the icon to its open image while pressed; Children[0] must be a SpriteImagePanel.
		/// </summary>
		public void MoreButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
		{
			var buttonSender = (Button)sender;
			var spriteImg = (SpriteImagePanel)buttonSender.Children[0];
			spriteImg.SpriteImage = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_moreButton_open");
		}
		public void MoreButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			var buttonSender = (Button)sender;
			var spriteImg = (SpriteImagePanel)buttonSender.Children[0];
			// The icon is restored before the Handled check, so it resets even when another
			// control consumed the click.
			spriteImg.SpriteImage = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_moreButton");

			if (e.InputSystem.Handled)
				return;
			e.InputSystem.Handled = true;

			// The more-objects screen returns with OBJECT_PICKER_INPUT_ID, and that return
			// rebuilds the quick access bar.
			var morescreenmodel = new LevelEditorMoreObjectsVM(systemProvider);
			var morescreen = new LevelEditorMoreObjectsScreen(this, systemProvider);
			morescreen.DataContext = morescreenmodel;

			var nextScreen = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
			nextScreen.Ref.AddChild(morescreen);
			// The first component animates from 1 to 0 over 0.25 seconds while the other two stay
			// at 0 with zero duration, so the screen slides in along one axis. The back animation
			// below runs 0 to 1, the reverse.
			nextScreen.Ref.TransitionToAnimation = new PropertyAnimator<Microsoft.Xna.Framework.Vector3>(nextScreen.Ref.UIRenderTransform.GetProperty<Microsoft.Xna.Framework.Vector3>("RenderTransformPositionOffset"), new Vector3Animator(
						new FloatAnimator(EasingFunctionTypes.Linear, 1.0f, 0.0f, 0.25f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f), 0.25f));
			nextScreen.Ref.TransitionBackAnimation = new PropertyAnimator<Microsoft.Xna.Framework.Vector3>(nextScreen.Ref.UIRenderTransform.GetProperty<Microsoft.Xna.Framework.Vector3>("RenderTransformPositionOffset"), new Vector3Animator(
						new FloatAnimator(EasingFunctionTypes.Linear, 0.0f, 1.0f, 0.25f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f), 0.25f));
			var intent = new TransitionIntent((int)LevelEditorPageConstants.OBJECT_PICKER_INPUT_ID);
			((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(nextScreen, null, null, intent);
		}

		/// <summary>
		/// With refresh true the new screen gets a copy of quickmodel rather than the shared
		/// instance. EntitySelected is cleared on whichever model is used. The screen is appended
		/// to rightSideToolbar, which must be non-null here.
		/// </summary>
		public void createQuickAccessBar(bool refresh)
		{
			QuickAccessEntityVM vm = refresh ? quickmodel.copyVM() : quickmodel;
			QuickAccessEntityScreen quickAccessScreen = new QuickAccessEntityScreen(vm, this, systemProvider);
			quickAccessScreen.DataContext = vm;
			vm.EntitySelected = false;
			rightSideToolbar.AddChild(quickAccessScreen);
		}

		public void NewButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
		{
			var buttonSender = (Button)sender;
			var spriteImg = (SpriteImagePanel)buttonSender.Children[0];
			// Tints the icon gray while pressed; the click handler restores white before its
			// Handled check.
			spriteImg.ImageColor = Microsoft.Xna.Framework.Color.Gray;
		}
		public void NewButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
			var buttonSender = (Button)sender;
			var spriteImg = (SpriteImagePanel)buttonSender.Children[0];
			spriteImg.ImageColor = Microsoft.Xna.Framework.Color.White;

			if (e.InputSystem.Handled)
				return;
			e.InputSystem.Handled = true;
			// The new-object picker returns with code 52 and an AssetPackageItem result, which
			// CreateObjectTemplate copies.
			NewObjectSelectModel newobject = new NewObjectSelectModel(this, systemProvider);

			NewObjectSelectScreen newentity = new NewObjectSelectScreen(newobject, systemProvider);
			newentity.DataContext = newobject;
			var nextScreen = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
			nextScreen.Ref.AddChild(newentity);
			nextScreen.Ref.TransitionToAnimation = new PropertyAnimator<Microsoft.Xna.Framework.Vector3>(nextScreen.Ref.UIRenderTransform.GetProperty<Microsoft.Xna.Framework.Vector3>("RenderTransformPositionOffset"), new Vector3Animator(
						new FloatAnimator(EasingFunctionTypes.Linear, 1.0f, 0.0f, 0.25f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f), 0.25f));
			nextScreen.Ref.TransitionBackAnimation = new PropertyAnimator<Microsoft.Xna.Framework.Vector3>(nextScreen.Ref.UIRenderTransform.GetProperty<Microsoft.Xna.Framework.Vector3>("RenderTransformPositionOffset"), new Vector3Animator(
						new FloatAnimator(EasingFunctionTypes.Linear, 0.0f, 1.0f, 0.25f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f),
						new FloatAnimator(EasingFunctionTypes.Linear, 0, 0, 0f), 0.25f));
			var intent = new TransitionIntent(52);
			((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(nextScreen, null, null, intent);
		}

		#endregion

		#region Intent handler
		/// <summary>
		/// Codes are routed in two stages. Inside the success block there are three independent
		/// if-chains, so one code is tested against each chain. After that block, codes 79, object
		/// picker, 78 and 89 are handled whatever the result.
		/// </summary>
		public void TransitionReturnedWithIntentResult(TransitionIntent intent)
		{
			if (intent == null)
				return;

			if (intent.IntentResult == TransitionIntentResult.Success)
			{
				if (intent.IntCode == 122)
				{
					// Runs the save under progress popup 1005; when that popup returns
					// successfully the 1005 branch below leaves the editor.
					NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(1005, screenManager, 
						behavior.SaveSceneAsync, screenManager, systemProvider, true);
				}
				else if (intent.IntCode == 52)
				{
					var returnedItem = (AssetPackageItem)intent.ResultValue;
					CreateObjectTemplate(returnedItem);
				}

				if(intent.IntCode == 1005)
				{
					((ScreenManager)intent.SourceValue).TransitionBackReturningIntent(intent:null,resultIsError:true);
				}
				else if (intent.IntCode == (int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID)
				{
					// Starts the play screen with code 78, whose own return is handled at the end
					// of this method.
					HandleReturnForPlayMode(78);
				}
				else if(intent.IntCode == (int)LevelEditorPageConstants.UI_PLAY_MODE_RETURN_ID)
				{
					// Play mode is about to start
					HandleReturnForPlayMode(89);
				}

				// Code 90 is the reload popup started for a successful code 89 return; once the
				// reload finishes, the UI editor opens with intent 85.
				if(intent.IntCode == 90)
				{
					var newIntent = new TransitionIntent(85, this);
					UIEditorScreen.ConstructAndTransitionToUIEditor(newIntent, screenManager, systemProvider);
				}
				else if(intent.IntCode == (int)LevelEditorPageConstants.SCENE_PICKER_INPUT_ID)
				{
					// scene picker screen only just for scenes for right now
					if (intent.IntentResult == TransitionIntentResult.Success)
					{
						// Resets the icon to the middle-layer image before switching to the picked
						// item.
						CurrentLayerImage = layerTexture2;
						// Scene loads SceneId with the UI-edit flag cleared. Screen loads the UI
						// edit scene for ScreenId. ScreenWithContext loads SceneId but sets the
						// flag. All three run under popup 1008, whose return is handled by the
						// 1008 branch below.
						var newSceneId = (ScenePickerScreen.ScenePickerResult)intent.ResultValue;
						if(newSceneId.PickedType == ScenePickerScreen.ScenePickerResultType.Scene)
						{
							loadNextSceneForUIEdit = false;
							NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(1008, async (reporting) =>
							{
								await behavior.SwitchToNewSceneAsync(newSceneId.SceneId, reporting);
							}, screenManager, systemProvider);
						}
						else if (newSceneId.PickedType == ScenePickerScreen.ScenePickerResultType.Screen)
						{
							loadNextSceneForUIEdit = true;
							NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(1008, async (reporting) =>
							{
								await behavior.SwitchToUIEditSceneForScreen(newSceneId.ScreenId, reporting);
							}, screenManager, systemProvider);
						}
						else if (newSceneId.PickedType == ScenePickerScreen.ScenePickerResultType.ScreenWithContext)
						{
							loadNextSceneForUIEdit = true;
							NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(1008, async (reporting) =>
							{
								await behavior.SwitchToNewSceneAsync(newSceneId.SceneId, reporting);
							}, screenManager, systemProvider);
						}
					}
				}
				else if(intent.IntCode == 1008 || intent.IntCode == 1002)
				{
					// After a scene switch popup (1008) or 1002 succeeds, the UI editor opens if
					// the current scene is a UI edit scene or one was requested. For example, a
					// ScreenWithContext pick sets loadNextSceneForUIEdit, so its 1008 return opens
					// the editor.
					if(currentSceneUIEditor || loadNextSceneForUIEdit)
					{
						loadNextSceneForUIEdit = true;
						var uiIntent = new TransitionIntent(85, this);
						UIEditorScreen.ConstructAndTransitionToUIEditor(uiIntent, screenManager, systemProvider);
					}
				}
			}

			// A crash reported from a child screen is passed back to the screen that opened the
			// editor, using whatever sourceIntent holds.
			if(intent.IntCode == 79)
			{
				// crash happened in level edit pass it to main
				screenManager.TransitionBackReturningIntent(intent: sourceIntent, resultIsError: true);
			}

			if (intent.IntCode == (int)LevelEditorPageConstants.OBJECT_PICKER_INPUT_ID)
			{
				// Removes the old quick access bar at index 2, if present, before building a fresh
				// one from a copied model.
				if (rightSideToolbar != null && rightSideToolbar.Children.Count > 2)
					rightSideToolbar.RemoveChildAt(2);
				createQuickAccessBar(true);
			}

			else if(intent.IntCode == 78)
			{
				// Coming back from play mode reloads the current scene under popup 1007; an error
				// instead copies the crash info into sourceIntent and leaves the editor.
				if (intent.IntentResult == TransitionIntentResult.Success)
				{
					// The reload rebuilds the placement helper on the middle layer; the icon follows.
					CurrentLayerImage = layerTexture2;
					NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(1007,
						behavior.ReloadCurrentSceneOnReturnFromPlayAsync, screenManager, systemProvider);
				}
				else if (intent.IntentResult == TransitionIntentResult.Error)
				{
					// stop the switch to available entities when the game is crashing going to play mode
					sourceIntent.IntentResult = TransitionIntentResult.Error;
					sourceIntent.ResultValue = intent.ResultValue;
					screenManager.TransitionBackReturningIntent(intent: sourceIntent, resultIsError: true);
				}
			}
			else if (intent.IntCode == 89)
			{
				// Same as the 78 case, but the reload runs under popup 90, so its success then
				// opens the UI editor.
				if (intent.IntentResult == TransitionIntentResult.Success)
				{
					NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(90,
						behavior.ReloadCurrentSceneOnReturnFromPlayAsync, screenManager, systemProvider);
				}
				else if (intent.IntentResult == TransitionIntentResult.Error)
				{
					// stop the switch to available entities when the game is crashing going to play mode
					sourceIntent.IntentResult = TransitionIntentResult.Error;
					sourceIntent.ResultValue = intent.ResultValue;
					screenManager.TransitionBackReturningIntent(intent: sourceIntent, resultIsError: true);
				}
			}
		}

		/// <summary>
		/// Repeats the code 89 result handling for an intent passed in directly; intent must be
		/// non-null because it is not checked.
		/// </summary>
		public void testHandleUIEditorBacker(TransitionIntent intent)
		{
			if (intent.IntentResult == TransitionIntentResult.Success)
			{
				NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(90,
						behavior.ReloadCurrentSceneOnReturnFromPlayAsync, screenManager, systemProvider);
			}
			else if(intent.IntentResult == TransitionIntentResult.Error)
			{
				// stop the switch to available entities when the game is crashing going to play mode
				sourceIntent.IntentResult = TransitionIntentResult.Error;
				sourceIntent.ResultValue = intent.ResultValue;
				screenManager.TransitionBackReturningIntent(intent: sourceIntent, resultIsError: true);
			}
		}

		#endregion

		#region Extra Stuff
		/// <summary>
		/// Gives the overlay's screen manager a UI theme before play if it has none. It reads the
		/// "UIThemeID" metadata value, which ulong.Parse requires to be numeric. The scene is then
		/// saved under popup code, and that code's return is routed in
		/// TransitionReturnedWithIntentResult.
		/// </summary>
		public void HandleGoToPlayMode(int code)
		{
			// constructAndTransitionTo the save and play screen
			var renderState = LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>();
			if (renderState != null && renderState.Ref.ManagedScreenManager.Ref.CurrentTheme == null)
			{
				string metadataID;
				if (LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("UIThemeID", out metadataID))
				{
					var newTheme = LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<UITheme>(ulong.Parse(metadataID));
					renderState.Ref.ManagedScreenManager.Ref.CurrentTheme = newTheme;
				}
			}
			NotifyingRecursiveProgressBarPopup.ConstructAndTransitionToAsyncTaskReportingPopup(code, behavior.SaveSceneAsync, screenManager, systemProvider);
		}

		/// <summary>
		/// Called after the save popup returns. It matches the engine resolution to the render
		/// target, registers the scene's first camera and pauses editor updates. It then puts the
		/// engine into play mode, calls LevelStart on every IGameStateMessageHandler in the active
		/// scene, and pushes a render-blocking play screen whose return uses code.
		/// </summary>
		public void HandleReturnForPlayMode(int code)
		{
			behavior.SyncLoadedEngineResolutionToRenderTarget();

			var camerasInLevel = CurrentScene.Ref.FindComponentsOfBaseType<CameraBase>();
			// When the scene has no camera, FirstOrDefault yields null and nothing is registered.
			var firstCam = camerasInLevel.FirstOrDefault()?.BaseRef as CameraBase;
			if (firstCam != null)
				LoadedGameEngine.GetSystem<IEngineSystem>().Engine.RegisterCamera(firstCam);

			var playScreenModel = new PlayGameModel(RenderTargetTexture, RenderTargetId, LoadedGameEngine, this, levelEditorScreen: null, systemProvider: systemProvider
				, enableFrameByFrame: EnableFrameByFrame);
			var playscreen = new PlayGameScreen(playScreenModel, GameEngineRenderStateManager,systemProvider);

			behavior.PushUpdatePause();
			GameEngineRenderStateManager.SetGameMode(LoadedGameEngineRenderStateManager.GameMode.PlayMode, false);

			var compList = LoadedGameEngine.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));
			for(var i  = 0; i < compList.Count; ++i)
			{
				// Components whose BaseRef does not implement the interface give null and are
				// skipped.
				var comp = compList[i].BaseRef as IGameStateMessageHandler;
				if (comp != null)
					comp.LevelStart();
			}
			var nextScreen = screenManager.ActivateNewScreen();
			nextScreen.Ref.IsRenderBlocker = true;
			nextScreen.Ref.AddChild(playscreen);
			var intent = new TransitionIntent(code);
			screenManager.TransitionToWithIntent(nextScreen, null, null, intent);
		}

		#endregion

		#region Templating Stuff

		/// <summary>
		/// goToObjectOverviewForSelected opens whatever SelectedAvailableEntity is once the
		/// behavior call has returned.
		/// </summary>
		public void CreateObjectTemplate(AssetPackageItem toCopy)
		{
			behavior.CreateObjectTemplate(toCopy);

			// Go to object overview
			goToObjectOverviewForSelected();
		}
		
		public void goToObjectOverviewForSelected()
		{
			var nextScreen = screenManager.ActivateNewScreen();
			// Used only by the tile editor and object overview branches; the state editors take
			// the entity itself.
			var baseEntityVM = new AvailableEntityVM(SelectedAvailableEntity.EntityPrefab, quickmodel, LoadedGameEngine);
			int intentCode = 51;
			// The name check runs first, so an entity named "Tileset" gets the tile editor and
			// code 36 whatever its components are. An entity with both state machine kinds gets
			// the first state editor. Every branch other than the tileset one returns with code
			// 51.
			if (SelectedAvailableEntity.Name == "Tileset")
			{
				var editview = new TileEditorModel(baseEntityVM, LoadedGameEngine, systemProvider);

				var editobject = new TileEditorScreen(editview, loadedGame, systemProvider);
				nextScreen = screenManager.ActivateNewScreen();
				nextScreen.Ref.IsRenderBlocker = true;
				nextScreen.Ref.AddChild(editobject);
				intentCode = 36;
			}
			else if (SelectedAvailableEntity.Entity.Ref.HasComponent<CStateMachine>())
			{
				var editview = new StateEditorModel(SelectedAvailableEntity.Entity.Ref, LoadedGameEngine, systemProvider);

				var editobject = new StateEditorScreen(editview, systemProvider);
				editobject.DataContext = editview;
				nextScreen = screenManager.ActivateNewScreen();
				nextScreen.Ref.IsRenderBlocker = true;
				nextScreen.Ref.AddChild(editobject);
			}
			else if (SelectedAvailableEntity.Entity.Ref.HasComponent<CStateMachineV2>())
			{
				var editview = new StateEditorModelV2(SelectedAvailableEntity.Entity.Ref, LoadedGameEngine, systemProvider);

				var editobject = new StateEditorPanelV2(editview, systemProvider);
				editobject.DataContext = editview;
				nextScreen = screenManager.ActivateNewScreen();
				nextScreen.Ref.IsRenderBlocker = true;
				nextScreen.Ref.AddChild(editobject);
			}
			else
			{
				var editview = new ObjectOverviewModel(baseEntityVM, LoadedGameEngine, systemProvider);

				var editobject = new ObjectOverviewScreen(editview, loadedGame, systemProvider);
				editobject.DataContext = editview;

				nextScreen = screenManager.ActivateNewScreen();
				nextScreen.Ref.IsRenderBlocker = true;
				nextScreen.Ref.AddChild(editobject);
			}

			// The selected entity travels as SourceValue, and HandleReturnWithIntent casts it back
			// to AvailableEntityVM for code 51.
			var intent = new TransitionIntent(intentCode, SelectedAvailableEntity);
			screenManager.TransitionToWithIntent(nextScreen, null, null, intent);
		}

		#endregion

		public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
		{
			// Kept so later crash handling can return the same intent to the screen that opened
			// the editor.
			sourceIntent = intent;
		}

		private void SetCurrentLayerImage(string layerName)
		{
			// Any name other than these three leaves the current image unchanged.
			if(layerName == "Middle Layer")
			{
				CurrentLayerImage = layerTexture2;
			}
			else if (layerName == "Back Layer")
			{
				CurrentLayerImage = layerTexture3;
			}
			else if (layerName == "Front Layer")
			{
				CurrentLayerImage = layerTexture1;
			}
		}
	}
}

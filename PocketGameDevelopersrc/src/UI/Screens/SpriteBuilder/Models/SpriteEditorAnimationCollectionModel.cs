/*
 * Holds the editor's list of animations for one entity and tracks which one is active. The
 * constructor puts a default entry first, then one SpriteEditorAnimationModel for each animation
 * the SpriteAnimationTool reports for the entity, and makes the first real animation active.
 * SetActiveAnimation records the pressed button, places the context menu relative to
 * measurmentForContextMenu and tells the parent panel model. AnimationButton_ContextSettings then
 * opens the options screen on a copy of that animation, and TransitionReturnedWithIntentResult
 * applies the result to lastActiveAnimation. Frame selections go up to the parent, and zoom
 * changes go out through ZoomChanged.
 */
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    public class SpriteEditorAnimationCollectionModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        #region Public Properteis

        private NotifyingList<SpriteEditorAnimationModel> allAnimationsForEntity;
        public NotifyingList<SpriteEditorAnimationModel> AllAnimations
        {
            get { return allAnimationsForEntity; }
            set
            {
                allAnimationsForEntity = value;
                NotifyPropertyChange("AllAnimations");
            }
        }

        private float contextMenuXPos = 0f;
        /// <summary>
        /// The assigned value is not used: the setter stores the last pushed button's X as a
        /// fraction of measurmentForContextMenu's width, so a button at 300 in a 600 wide control
        /// gives 0.5. Both objects must be set before any assignment.
        /// </summary>
        public float ContextMenuXPos
        {
            get { return contextMenuXPos; }
            set
            {
                contextMenuXPos = lastPushedAnimationButton.ActualX / measurmentForContextMenu.ActualWidth;
                NotifyPropertyChange("ContextMenuXPos");
            }
        }

        private float contextMenuYPos = 0f;
        /// <summary>
        /// Likewise ignores the value and stores, as a fraction of the control's height, the point
        /// one button height above the button's top; for example Y 400, button height 50 and
        /// control height 900 give (400 - 50) / 900, about 0.39.
        /// </summary>
        public float ContextMenuYPos
        {
            get { return contextMenuYPos; }
            set
            {
                contextMenuYPos = lastPushedAnimationButton.ActualY / measurmentForContextMenu.ActualHeight - lastPushedAnimationButton.ActualHeight / measurmentForContextMenu.ActualHeight;
                NotifyPropertyChange("ContextMenuYPos");
            }
        }
        #endregion

        #region Events

        public event EventHandler<Tuple<float, float>> ZoomChanged;

        #endregion


        public ContextMenuPanel contextMenu = null;
        /// <summary>
        /// Must be assigned by the owner before SetActiveAnimation or AddAnimation run, since both
        /// toggle its visibility and the menu positions divide by its size.
        /// </summary>
        public UIControl measurmentForContextMenu = null;

        private Button lastPushedAnimationButton = null;

        private ISystemProvider systemProvider;
        private IAssetCacheSystem assetCache;
        private ISystemProvider loadedGame;
        private EntityBase sourceEntity;

        /// <summary>
        /// Set by SetActiveAnimation; the options screen's result is written back to this
        /// animation.
        /// </summary>
        public SpriteEditorAnimationModel lastActiveAnimation = null;
        private ClickableImagePanelModel parentVM;

        public SpriteEditorAnimationCollectionModel(EntityBase sourceEntity, ISystemProvider loadedGame, ISystemProvider systemProvider, ClickableImagePanelModel parentVM)
        {
            this.systemProvider = systemProvider;
            this.loadedGame = loadedGame;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            this.parentVM = parentVM;


            AllAnimations = new NotifyingList<SpriteEditorAnimationModel>();
            this.sourceEntity = sourceEntity;

            // Add default
            var animationTool = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);
            var hangingAnimations = animationTool.AllAnimationsForThisEntity();

            // Add the base model
            var newDefaultModel = new SpriteEditorAnimationModel(true, loadedGame, systemProvider, this);
            // The default entry stays at index 0, so index 1 is the first animation from the tool.
            AllAnimations.Add(newDefaultModel);

            for (int i = 0; i < hangingAnimations.Count; ++i)
            {
                var curAnimation = hangingAnimations[i].Ref;
                var newInstance = new SpriteEditorAnimationModel(sourceEntity, curAnimation, loadedGame, systemProvider, this);
                AllAnimations.Add(newInstance);
            }

            // When the entity has no stored animations, only the default entry exists and nothing
            // is marked active.
            if(AllAnimations.Count > 1)
            {
                AllAnimations[1].IsActiveAnimation = true;
            }
        }

        /// <summary>
        /// Passes a frame selection from a child animation model straight to the parent panel
        /// model.
        /// </summary>
        public void setActiveFrame(SpriteEditorAnimationFrameModel e)
        {
            parentVM.NewAnimationFrameSelected(e);
        }

        // Adding an animation with 1 frame of animation
        public void AddAnimation(string animationName, float firstFrameDuration)
        {
            // Creates the animation through the tool for the entity and gives it one frame of the
            // given duration. A model for it is then appended, marked active, and the context menu
            // control is hidden.
            var tool = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);
            var newAnimation = tool.CreateAnimation(animationName);
            var frame = tool.AddNewFrameToAnimation(newAnimation.SerializedAssetId, firstFrameDuration);

            var newModel = new SpriteEditorAnimationModel(sourceEntity, newAnimation, loadedGame, systemProvider, this);
            newModel.IsActiveAnimation = true;
            AllAnimations.Add(newModel);

            measurmentForContextMenu.IsVisible = false;
        }

        /// <summary>
        /// Marks the press as handled in the input system.
        /// </summary>
        public void handleInputPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
        }

        public void AnimationButton_ContextSettings(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            var rootButton = (Button)sender;
            // The animation comes from the button stored by SetActiveAnimation, not from the
            // sender, so that call must have run first; the sender only supplies the screen
            // manager and is attached to the intent.
            var animModel = (SpriteEditorAnimationModel)lastPushedAnimationButton.DataContext;

            // The screen edits a copy; the name and the frame durations are applied back when the
            // screen returns.
            var copyModel = animModel.MakeCopy();
            var vm = new AnimationOptionsVM(copyModel, systemProvider);
            var animOptions = new AnimationOptionsScreen(systemProvider);
            animOptions.DataContext = vm;
            
            // A new screen is activated and filled before the transition; the MODIFY_ANIMATION
            // code on the intent is the one TransitionReturnedWithIntentResult checks for.
            var changeAnimationScreen = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            changeAnimationScreen.Ref.AddChild(animOptions);

            TransitionIntent intent = new TransitionIntent((int)EngineIntent.MODIFY_ANIMATION, rootButton);
            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(changeAnimationScreen, null, null, intent);
        }

        public void SetActiveAnimation(object sender)
        {
            // The button is stored first because the two position setters below read it; the 1f
            // values assigned to them are not used.
            var btn = (Button)sender;
            lastPushedAnimationButton = btn;
            var animModel = (SpriteEditorAnimationModel)lastPushedAnimationButton.DataContext;

            ContextMenuYPos = 1f;
            ContextMenuXPos = 1f;

            // Clears the flag on the previous animation before the new one takes its place, so
            // selections made here leave one entry marked active.
            if (lastActiveAnimation != null)
                lastActiveAnimation.IsActiveAnimation = false;

            lastActiveAnimation = animModel;

            parentVM.SetCurrentAnimation(animModel);

            animModel.IsActiveAnimation = true;
            // Shows the context menu control that AddAnimation hides.
            measurmentForContextMenu.IsVisible = true;
        }

        /// <summary>
        /// Raises ZoomChanged with x and y packed into a tuple, only when there is a subscriber.
        /// </summary>
        public void SetZoomChanged(float x, float y)
        {
            if (ZoomChanged != null)
                ZoomChanged(this, new Tuple<float, float>(x, y));
        }

        /// <summary>
        /// Does nothing when there is no intent or no active animation, or when the intent code is
        /// not MODIFY_ANIMATION.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent == null)
                return;

            if (lastActiveAnimation == null)
                return;

            if (intent.IntCode == (int)EngineIntent.MODIFY_ANIMATION)
            {
                var stringValue = (string)intent.ResultValue;
                // A null or empty result keeps the current name.
                if (stringValue != ""  && stringValue != null)
                {
                    // The new name goes to lastActiveAnimation, the animation chosen before the
                    // options screen opened.
                    lastActiveAnimation.AnimationName = stringValue;
                }

                // The options screen set the durations on the raw frames through a copy of this
                // model, so each frame assigns its duration to itself to tell the frame strip.
                foreach (SpriteEditorAnimationFrameModel frame in lastActiveAnimation.AnimationFrames)
                {
                    frame.FrameDuration = frame.FrameDuration;
                }

                // FPS is taken from the first frame, for example a duration of 0.1 gives 10. This
                // throws if there are no frames and gives infinity if the duration is 0.
                lastActiveAnimation.CalculatedFPS = 1f / lastActiveAnimation.AnimationFrames[0].FrameDuration;
            }
        }

        /// <summary>
        /// Required by ITransitionEventDataContext; nothing is done when this context is
        /// transitioned to.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
        }
    }
}

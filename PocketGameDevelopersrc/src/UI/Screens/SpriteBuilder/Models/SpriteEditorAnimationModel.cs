using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CaldaTra.Threading;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Animation;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.Authentication;
using Microsoft.Xna.Framework.Media;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    /// <summary> Contains all of the data for a single animatoin </summary>
    public class SpriteEditorAnimationModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        public SpriteEditorAnimationFrameModel lastActiveFrame;

        private string animationName; //Name of the animation
        private string animationNameShort; //Name of the animation (Truncated)

        private bool isActiveAnimation; //Determines whether it is the active aniamtion

        /// <summary>
        /// The overall animation name
        /// </summary>
        public string AnimationName
        {
            get
            {
                // The getter reads the name from the underlying SpriteAnimation, while the
                // truncated name is built from the local field, so the two only agree after the
                // setter has run.
                return animationToPlay.Ref.AnimationName;
            }
            set
            {
                animationName = value;
                animationToPlay.Ref.AnimationName = value;

                // The value passed to AnimationNameShort is stored but never read back; the getter
                // always truncates animationName, so this line mainly raises the change notice for
                // the short name.
                AnimationNameShort = value; //Set Short name at the same time

                NotifyPropertyChange("AnimationName");
            }
        }

        /// <summary>
        /// The truncated animation name. If the name is too long returns a truncated version Ex 0....
        /// </summary>
        public string AnimationNameShort
        {
            get
            {
                // Truncation is capped at 10 characters; a name set only on the raw animation and
                // never through AnimationName leaves this field null.
                return StringFunctions.Truncate(animationName, 10);
            }
            set
            {
                animationNameShort = value;
                NotifyPropertyChange("AnimationNameShort");
            }
        }

        /// <summary>
        /// Determines whether the animation is the active animation
        /// </summary>
        public bool IsActiveAnimation
        {
            get
            {
                return isActiveAnimation;
            }
            set
            {
                isActiveAnimation = value;
                NotifyPropertyChange("IsActiveAnimation");
            }
        }

        /// <summary>
        /// The maximum duration of the aniumation is the sums of all individually lasting.
        /// </summary>
        public float MaxAnimationDuration
        {
            get
            {
                return animationToPlay.Ref.MaxDuration;
            }
        }

        /// <summary>
        /// The raw reference of the aniamtion sprite.
        /// </summary>
        public SpriteAnimation RawAnimation
        {
            get
            {
                return animationToPlay.Ref;
            }
        }

        private float contextMenuXPos;
        /// <summary>
        /// The holder of the position of a selected frame. So we can accurately place the context menu next to the frame.
        /// </summary>
        public float ContextMenuXPos
        {
            get
            {
                return contextMenuXPos;
            }
            set
            {
                // The assigned value is ignored; the position is always recomputed as the selected
                // button's X divided by the measuring control's width, giving a 0 to 1 fraction.
                // Both selectedFrameButton and measurmentForContextMenu must be set first, and a
                // zero width yields infinity or NaN rather than an exception.
                contextMenuXPos = (selectedFrameButton.ActualX) / measurmentForContextMenu.ActualWidth;
                NotifyPropertyChange("ContextMenuXPos");
            }
        }

        /// <summary>
        /// The context menu shown when an animation frame button is preesed
        /// </summary>
        public ContextMenuPanel contextMenu;
        public UIControl measurmentForContextMenu;

        //The selectged animation button
        private Button selectedFrameButton;

        private NotifyingList<SpriteEditorAnimationFrameModel> animationFrames;
        /// <summary>
        /// The frames in the aniamtion
        /// </summary>
        public NotifyingList<SpriteEditorAnimationFrameModel> AnimationFrames
        {
            get
            {
                return animationFrames;
            }
            set
            {
                animationFrames = value;
                NotifyPropertyChange("AnimationFrames");
            }
        }

        /// <summary>
        /// The SpriteAnimation that contains the ViewModel data
        /// </summary>
        private ObjectHandle<SpriteAnimation> animationToPlay;
        public ObjectHandle<SpriteAnimation> AnimationToPlay
        {
            get
            {
                return animationToPlay;
            }
            set
            {
                animationToPlay = value;
                NotifyPropertyChange("AnimationToPlay");
            }
        }

        private float calculatedFPS;
        /// <summary>
        /// The calculated FPS of the aniamtion.
        /// </summary>
        public float CalculatedFPS
        {
            get
            {
                return calculatedFPS;
            }
            set
            {
                calculatedFPS = value;
                NotifyPropertyChange("CalculatedFPS");
            }
        }

        private EntityBase sourceEntity;
        private ISystemProvider systemProvider;
        private ISystemProvider loadedGameEngine;
        private SpriteEditorAnimationCollectionModel parentVM;
        public ISystemProvider LoadedGameEngine
        {
            get
            {
                return loadedGameEngine;
            }
            private set
            {
                loadedGameEngine = value;
                NotifyPropertyChange("LoadedGameEngine");
            }
        }
        /// <summary>
        /// Marks the placeholder model behind the "add animation" button; that constructor leaves
        /// the animation handle, frames and name unset, so members reading them must not be used on
        /// it.
        /// </summary>
        public bool isBlankForAdd { get; private set; } //bool for thte add animation button

        public SpriteEditorAnimationModel(bool isBlankforAdd, ISystemProvider loadedGame, ISystemProvider systemProvider, SpriteEditorAnimationCollectionModel parentvm)
        {
            isBlankForAdd = isBlankforAdd;

            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGame;
            parentVM = parentvm;
        }

        public SpriteEditorAnimationModel(EntityBase sourceEntity, SpriteAnimation animation, ISystemProvider loadedGame, ISystemProvider systemProvider, SpriteEditorAnimationCollectionModel parentvm)
        {
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGame;

            // The handle is requested from the cache of the system provider the animation came
            // from, not from the providers passed in, so it resolves against the animation's own
            // origin.
            AnimationToPlay = animation.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(animation);
            this.sourceEntity = sourceEntity;
            parentVM = parentvm;

            //Load all children aniamtions
            AnimationFrames = new NotifyingList<SpriteEditorAnimationFrameModel>();

            // Runs through the setter so the raw animation name, the short name and their
            // notifications stay in step from the start.
            AnimationName = animation.AnimationName;

            foreach (ObjectHandle<SpriteAnimationFrame> frame in animation.AnimationFrames)
                AnimationFrames.Add(new SpriteEditorAnimationFrameModel(frame.Ref, systemProvider, this));

            //To start out with, lets set the first frame to be active
            SetActiveFrame(AnimationFrames[0]);

            // Frame rate is taken from the first frame only, e.g. a duration of 0.1 gives 10 FPS;
            // a zero duration gives infinity.
            CalculatedFPS = 1f / AnimationFrames[0].FrameDuration;
        }

        /// <summary>
        /// Function to copy the animation. Used when copying object data between entities.
        /// </summary>
        /// <returns></returns>
        public SpriteEditorAnimationModel MakeCopy()
        {
            //New Model
            SpriteEditorAnimationModel newAnimmModel = new SpriteEditorAnimationModel(sourceEntity, (animationToPlay.Ref), loadedGameEngine, systemProvider, parentVM);

            return newAnimmModel;
        }

        #region Onion Skin
        /// <summary>
        /// Extra data for the onion skin tool
        /// </summary>
        /// <param name="currentFrame"></param>
        /// <returns></returns>
        public int GetOnionSkinFrameIndex(SpriteEditorAnimationFrameModel currentFrame)
        {
            int indexOfCurrentFrame = 0;
            for (int i = 0; i < AnimationFrames.Count; i++)
            {
                if (AnimationFrames[i] == currentFrame)
                {
                    indexOfCurrentFrame = i;
                    break;
                }
            }

            indexOfCurrentFrame--;
            if (indexOfCurrentFrame < 0)
                indexOfCurrentFrame = 0;

            return indexOfCurrentFrame;
        }
        #endregion

        #region ANIMATION FRAMES

        public void AddFrameAtEnd(object sender, ScreenLocationClickedArgs e)
        {
            //Increment a stat that records the user added a frame
            PocketDevStats.IncrementStat("stat_23054jhoweifhdlifghalsdf", systemProvider);

            Button thisButton = (Button)sender;
            thisButton.UIStyleVariant = 3;

            //The adding at the end is just the length of the items since its a list
            int indexToInsert = AnimationFrames.Count;
            // New frames always start with 0.1 as the requested duration.
            InsertFrame(indexToInsert, 0.1f);
            contextMenu.IsVisible = false;
        }

        public void InsertFrame(int index, float duration)
        {
            SpriteAnimationTool myAnimationTool = this.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);

            //Create forward
            SpriteAnimationFrame addedFrame = myAnimationTool.AddNewFrameToAnimation(this.animationToPlay.SerializedReferenceId, duration);

            //Create ViewModel of the frame
            SpriteEditorAnimationFrameModel newFrame = new SpriteEditorAnimationFrameModel(addedFrame, this.systemProvider, this );
            // The new frame becomes active, which also tells the parent view model.
            AnimationFrames.Insert(index, newFrame);

            SetActiveFrame(newFrame);
        }

        public void RemoveFrame(SpriteEditorAnimationFrameModel modelToRemove)
        {
            // Index is taken before removal so the frame now at that slot, or the new last frame,
            // can be selected afterwards.
            int animationIndex = AnimationFrames.IndexOf(modelToRemove);

            //An animation keeps at least one frame
            if (AnimationFrames.Count <= 1)
                return;

            //Remove from the animation
            animationToPlay.Ref.RemoveFrame(modelToRemove.RawSpriteAnimationFrame);

            //Remove it from the VM List
            AnimationFrames.Remove(modelToRemove);

            SpriteAnimationTool myAnimationTool = this.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sourceEntity);
            //Remove from the tool.
            myAnimationTool.RemoveFrameFromAnimation(modelToRemove.RawSpriteAnimationFrame.SerializedAssetId, this.RawAnimation.SerializedAssetId);

            // Durations are refreshed after the frame is gone from both the animation and the tool
            // so the total reflects the remaining frames.
            RawAnimation.RefreshFrameDurations();

            //Set the visible frame
            SetActiveFrame(AnimationFrames[animationIndex == AnimationFrames.Count ? AnimationFrames.Count - 1 : animationIndex]);
        }

        #endregion

        /// <summary>
        /// From a button on the frame panel sets the context menu item to that frame
        /// </summary>
        /// <param name="b"></param>
        public void SetUpClickForContextMenu(Button b)
        {
            selectedFrameButton = b;
            contextMenu.IsVisible = true;

            // Any value works here; the setter computes the real position from
            // selectedFrameButton, so that must be assigned first.
            ContextMenuXPos = 1f; 
        }

        public void SetActiveFrame(SpriteEditorAnimationFrameModel activeFrame)
        {
            // Clears the previous highlight so only one frame shows as active at a time.
            if (lastActiveFrame != null)
            {
                lastActiveFrame.IsActiveFrame = false;
            }

            lastActiveFrame = activeFrame;
            activeFrame.IsActiveFrame = true;

            parentVM.setActiveFrame(activeFrame);
        }

        #region ContextMenuOptions
        public void frameOptions(object sender, ScreenLocationClickedArgs e)
        {
            // Marks input handled so the click does not also reach controls beneath the menu.
            e.InputSystem.Handled = true;

            if (contextMenu != null)
                contextMenu.IsVisible = false;

            //So we can get the model from the button
            SpriteEditorAnimationFrameModel selectedModel = (SpriteEditorAnimationFrameModel)selectedFrameButton.DataContext;

            FrameOptionsModel model = new FrameOptionsModel(selectedModel, this, systemProvider);
            //Transit to the next screen
            FrameOptionsScreen newScreen = new FrameOptionsScreen(model, systemProvider);

            newScreen.DataContext = model;

            //This is important so that once we transition back to the "spriteBuilderScreen" it will recieve this model and can change the frame.
            TransitionIntent intent = new TransitionIntent(92, selectedModel);
            ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(newScreen, null, null, intent);
        }
        #endregion

        #region ANIMATION BUTTONS
        /// <summary>
        /// The action when an animation button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AnimationButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            parentVM.SetActiveAnimation(sender);
        }

        public void NewAnimationButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button thisButton = (Button)sender;
            thisButton.UIStyleVariant = 5;
            thisButton.BackgroundSkinColor = Color.White;
        }

        public void NewAnimationButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button thisButton = (Button)sender;
            thisButton.UIStyleVariant = 3;

            // Style is reset before this check so the button looks released even when another
            // control already consumed the input.
            if (e.InputSystem.Handled)
                return;

            //Increment a stat that records the user added in animation
            PocketDevStats.IncrementStat("stat_23iu5hl3kit4erheskrltjh", systemProvider);

            //Create a new animation in the parent VM
            //All animations start off the the name of of Anim_ PLUS how many animations exist
            string nameOfNewanimmation = "Anim_" + parentVM.AllAnimations.Count.ToString();
                        
            parentVM.AddAnimation(nameOfNewanimmation, 0.1f);            
        }
        #endregion

        #region Input Functions
        public void handleInputPressed(object sender, ScreenLocationPressedArgs e)
        {
            if (e.InputSystem.Handled)
                return;

            // Consumes the press so later handlers in the same pass, such as
            // NewAnimationButton_ButtonClicked, see it as handled.
            e.InputSystem.Handled = true;
        }
        #endregion

        #region Animation Transitions
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent != null && intent.IntentResult == TransitionIntentResult.SucessWithData) //Followed through
            {
                //Set frame Duration
                if (intent.IntCode == 92)
                {
                    SpriteEditorAnimationFrameModel incomingModel = (SpriteEditorAnimationFrameModel)intent.SourceValue;

                    // Assigns the duration to itself so the setter runs again and pushes the value
                    // edited on the options screen through its side effects.
                    incomingModel.FrameDuration = (incomingModel.FrameDuration);
                }
            }
        }
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            
        }
        #endregion


    }
}

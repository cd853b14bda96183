/*
 * Backs a popup that lists sprite animations and lets the user choose one. The constructor wraps
 * each handle in a SpriteAnimationImageModel. Setting SelectedAnimation builds frame models for
 * that animation's frames and feeds AnimationSpeed, which reads the first frame's duration. When
 * an item is chosen, OnEntitySelectedHandler writes the animation into the intent carried by the
 * event args and transitions back to the previous screen with it.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EntityAnimationsModel : BasePropertyChangeNotifier
    {
        NotifyingList<SpriteAnimationImageModel> allAnimations;
        public NotifyingList<SpriteAnimationImageModel> AllAnimations { get { return allAnimations; } set { allAnimations = value; NotifyPropertyChange("AllAnimations"); } }

        string selectionTitle;
        /// <summary>
        /// The getter always prepends the fixed prompt, so a title of "Player" reads "Choose an
        /// animation for Player". The constructor sets the field directly and raises no
        /// notification.
        /// </summary>
        public string SelectionTitle { get { return "Choose an animation for " + selectionTitle; }  set { selectionTitle = value; NotifyPropertyChange("SelectionTitle"); } }


        SpriteFrameImageModel selectedFrame;
        public SpriteFrameImageModel SelectedFrame { get { return selectedFrame; } set { selectedFrame = value; NotifyPropertyChange("SelectedFrame"); } }

        string selectedFrameDuration;
        public string SelectedFrameDuration { get { return selectedFrameDuration; } set { selectedFrameDuration = value; NotifyPropertyChange("SelectedFrameDuration"); } }

        SpriteAnimationImageModel selectedAnimation;
        /// <summary>
        /// Besides storing the selection, the setter copies its AnimationToPlay handle and rebuilds
        /// AllSelectedAnimationFrames. For each frame it gathers the atlas texture, the source
        /// rectangle and the duration into a new SpriteFrameImageModel. The value is dereferenced
        /// at once, so a null selection throws.
        /// </summary>
        public SpriteAnimationImageModel SelectedAnimation { get { return selectedAnimation; } set { selectedAnimation = value; AnimationToPlay = value.AnimationToPlay; NotifyingList<SpriteFrameImageModel> newList = new NotifyingList<SpriteFrameImageModel>(); foreach (ObjectHandle<SpriteAnimationFrame> frame in value.AnimationToPlay.Ref.AnimationFrames) {ObjectHandle<STexture> texture = frame.Ref.FrameImage.Ref.SourceAtlas.Texture; Rectangle source = frame.Ref.FrameImage.Ref.SourceRectangle; float frameDur = frame.Ref.FrameDuration; SpriteFrameImageModel model = new SpriteFrameImageModel(frame.Ref, texture,frameDur, source , loadedGameEngine); newList.Add(model); } AllSelectedAnimationFrames = newList; NotifyPropertyChange("SelectedAnimation"); } }

        NotifyingList<SpriteFrameImageModel> allSelectedAnimationFrames;
        public NotifyingList<SpriteFrameImageModel> AllSelectedAnimationFrames { get { return allSelectedAnimationFrames; } set { allSelectedAnimationFrames = value; NotifyPropertyChange("AllSelectedAnimationFrames"); } }

        string animationSpeed;
        /// <summary>
        /// Gives frames per second from the first frame's duration: a duration of 0.25 gives "4".
        /// It is computed on every read, and the stored animationSpeed field is only assigned and
        /// notified. A selected animation with at least one frame is required.
        /// </summary>
        public string AnimationSpeed { get { return ((1 / selectedAnimation.AnimationToPlay.Ref.AnimationFrames[0].Ref.FrameDuration).ToString() == null) ? "" : (1 / selectedAnimation.AnimationToPlay.Ref.AnimationFrames[0].Ref.FrameDuration).ToString(); }  set { animationSpeed = value; NotifyPropertyChange("AnimationSpeed"); } }

        ObjectHandle<SpriteAnimation> animationToPlay;
        public ObjectHandle<SpriteAnimation> AnimationToPlay { get { return animationToPlay; } private set { animationToPlay = value; NotifyPropertyChange("AnimationToPlay"); } }


        ISystemProvider loadedGameEngine;
        public ISystemProvider LoadedGameEngine { get { return loadedGameEngine; } private set { loadedGameEngine = value; NotifyPropertyChange("LoadedGameEngine"); } }

        ISystemProvider systemProvider;

        public EntityAnimationsModel(string selectionTitle, List<ObjectHandle<SpriteAnimation>> animationCollection, ISystemProvider loadedGame, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGame;
            this.systemProvider = systemProvider;
            allAnimations = new NotifyingList<SpriteAnimationImageModel>();
            // Each handle gets its own image model, built with a null third argument, and the
            // order of animationCollection is kept.
            foreach (ObjectHandle<SpriteAnimation> anim in animationCollection)
            {
                allAnimations.Add(new SpriteAnimationImageModel(anim, loadedGame, null));
            }

            this.selectionTitle = selectionTitle;
        }

        public void OnEntitySelectedHandler(object source, Screens.AllEntitySpriteAnimationsPopup.SpriteSelectedEventArgs args)
        {
            // The event source is cast to UIControl, and its DataContext is read as the chosen
            // SpriteAnimationImageModel. The transition runs through the control's screen manager.
            UIControl control = source as UIControl;
            ScreenManager manager = control.ScreenManager.Ref;
            SpriteAnimationImageModel selectedItem = control.DataContext as SpriteAnimationImageModel;
            SpriteAnimation objectToReturn = selectedItem.AnimationToPlay.Ref;
            args.IntentToReturn.IntentResult = TransitionIntentResult.Success;
            args.IntentToReturn.ResultValue = objectToReturn;
            // Returns to the previous screen with the intent taken from the event args, marked
            // Success. Its result value is the SpriteAnimation object itself, not a handle.
            manager.TransitionBackReturningIntent(null, null, args.IntentToReturn);
            
        }

    }
}

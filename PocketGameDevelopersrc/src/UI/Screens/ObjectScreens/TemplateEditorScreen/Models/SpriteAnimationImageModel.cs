/*
 * Wraps one sprite animation handle for display as a button in the all-animations popup. It
 * exposes the handle and a display name. Pressing a button sets one style variant and clicking
 * sets another; when the model was created with a parent view model, a click also reports this
 * model to that parent.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Referencing;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
	/// <summary>
	/// Represents a sprite animation shown as a clickable image.
	/// </summary>
	public class SpriteAnimationImageModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Property changed notifications
        /// </summary>
        ObjectHandle<SpriteAnimation> animationToPlay;
        public ObjectHandle<SpriteAnimation> AnimationToPlay
        {
            get { return animationToPlay; }
            private set
            {
                animationToPlay = value;
                NotifyPropertyChange(nameof(AnimationToPlay));
            }
        }
        ISystemProvider loadedGameEngine;

        string animationName;
        public string AnimationName
        {
            // Only the getter truncates, calling StringFunctions.Truncate with a limit of 10,
            // while the field keeps the full animation name.
            get { return StringFunctions.Truncate(animationName, 10); }
            private set
            {
                animationName = value;
                NotifyPropertyChange(nameof(AnimationName));
            }
        }

        AllEntitySpriteAnimationsPopupVM ParentVM;

        public SpriteAnimationImageModel(ObjectHandle<SpriteAnimation> animationToPlay, ISystemProvider loadedGameEngine, 
            AllEntitySpriteAnimationsPopupVM parentVM = null)
        {
            // The handle's Ref is read here, so the handle passed in must point at a loaded
            // animation. The name goes into the backing field without a notification, while
            // AnimationToPlay goes through its notifying setter.
            animationName = animationToPlay.Ref.AnimationName;
            AnimationToPlay = animationToPlay;
            this.loadedGameEngine = loadedGameEngine;

            // The parent is optional. Without it, a click only restyles the button.
            if(parentVM != null)
            {
                ParentVM = parentVM;
            }
        }
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RootButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Pressing sets the Other2 variant and the following click sets Other1, so the button
            // shows a different style while it is held.
            var button = (Button)sender;
            button.UIStyleVariant = UIStyleVariant.Other2;
        }
        public void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var button = (Button)sender;
            button.UIStyleVariant = UIStyleVariant.Other1;
            // The parent receives the button as sender and this model as the second argument,
            // which identifies the chosen animation.
            if(ParentVM != null)
            {
                ParentVM.RootButton_ButtonClicked(sender, this);
            }
        }
    }
}

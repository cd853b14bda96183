/*
 * Holds the state behind the animation options screen and carries out its button actions on a
 * SpriteEditorAnimationModel. Its three notifying properties feed the screen's bindings, and speed
 * and name changes are also written to animModel so the sprite editor sees them. A speed change
 * rewrites every frame's duration on the stored animation asset, and a rename goes through the
 * screen keyboard system. The transition methods keep the ScreenManager and the incoming intent so
 * that handlers can later return to the opener with a result. TransitionedToWithIntent must run
 * before any handler that uses sourceIntent or ScreenManager.
 */
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites
{
    public class AnimationOptionsVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Set in TransitionedToWithIntent; DuplicatedButton_ButtonClicked and the 102 case use it
        /// to go back to the opener.
        /// </summary>
        ScreenManager ScreenManager;

        ISystemProvider systemProvider;
        private float calculatedFPS;
        public float CalculatedFPS
        {
            get => calculatedFPS;
            set
            {
                calculatedFPS = value;
                NotifyPropertyChange(nameof(CalculatedFPS));
            }
        }
        private string animationName;
        public string AnimationName
        {
            get => animationName;
            set
            {
                animationName = value;
                // This string must match the property name, because the screen binds through
                // nameof(AnimationName) and would not pick up the change otherwise.
                NotifyPropertyChange("AnimationName");
            }
        }

        private ObjectHandle<SpriteAnimation> animationToPlay;
        public ObjectHandle<SpriteAnimation> AnimationToPlay
        {
            get => animationToPlay;
            set
            {
                animationToPlay = value;
                NotifyPropertyChange(nameof(AnimationToPlay));
            }
        }

        SpriteEditorAnimationModel animModel;

        /// <summary>
        /// The intent the screen was opened with, stored by TransitionedToWithIntent; a successful
        /// rename writes the new name into its ResultValue.
        /// </summary>
        TransitionIntent sourceIntent;

        public AnimationOptionsVM(SpriteEditorAnimationModel animModel, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.animModel = animModel;
            this.AnimationToPlay = animModel.AnimationToPlay;
            // The name shown at first is read from the animation behind the handle, while the
            // rename keyboard is prefilled from animModel.AnimationName.
            AnimationName = this.animationToPlay.Ref.AnimationName;
            CalculatedFPS = animModel.CalculatedFPS;
        }

        public void RenameButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            rename(animModel.AnimationName);
        }

        void rename(string name)
        {
            HandleAsyncRename(name);
        }

        async Task HandleAsyncRename(string name)
        {
            IScreenKeyboardSystem keyboardSystem = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // Awaits the screen keyboard, prefilled with the current name, in AlphaText mode; a
            // cancelled input leaves every name unchanged.
            ScreenInputResult result = await keyboardSystem.ShowScreenKeyboard("Rename your animation", "Choose a new name for your animation", name, ScreenInputType.AlphaText);
            if (result.WasSuccess)
            {
                // The new name goes to three places: the bound property for the label, the source
                // intent for the opener, and animModel for the editor.
                AnimationName = result.Result;
                sourceIntent.ResultValue = result.Result;

                animModel.AnimationName = result.Result;
            }
        }

        public void DuplicatedButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            sourceIntent.IntentResult = TransitionIntentResult.Unknown;
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        public void deleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ConfirmActionScreen screen = new ConfirmActionScreen(systemProvider);
            ConfirmActionVM model = new ConfirmActionVM("Are you sure you want to delete this animation?", "trash", systemProvider);
            screen.DataContext = model;

            ObjectHandle<UIScreen> screenTransitionTo = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();

            screenTransitionTo.Ref.AddChild(screen);

            TransitionIntent intent = new TransitionIntent(101, "fisih");

            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(screenTransitionTo, null, null, intent);
        }

        public void UpButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            float calculatedFPS = CalculatedFPS;
            // Example: 12 becomes 13, so every frame gets a duration of 1 / 13 ≈ 0.077; 60 becomes
            // 61 and is clamped back to 60.
            calculatedFPS += 1;
            if(calculatedFPS < 1)
            {
                calculatedFPS = 1;
            }

            if(calculatedFPS > 60)
            {
                calculatedFPS = 60;
            }

            float wholeFrameDuration = 1.0f / calculatedFPS;

            // The animation is loaded by its serialized id from the asset cache of the system
            // provider that the raw animation came from, and its frames are edited there.
            ISystemProvider originSystemProvider = animModel.RawAnimation.OriginSystemProvider;
            IAssetCacheSystem assetCache = originSystemProvider.GetSystem<IAssetCacheSystem>();
            ObjectHandle<SpriteAnimation> animation = assetCache.LoadObject<SpriteAnimation>(animModel.RawAnimation.SerializedAssetId);
            
            foreach (ObjectHandle<SpriteAnimationFrame> frame in animation.Ref.AnimationFrames)
            {
                frame.Ref.FrameDuration = wholeFrameDuration;
            }

            animation.Ref.RefreshFrameDurations();
            
            // animModel and the bound property both get the clamped value, which keeps the editor
            // model and the screen in step.
            animModel.CalculatedFPS = calculatedFPS;
            CalculatedFPS = calculatedFPS;
        }

        public void DownButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            float calculatedFPS = CalculatedFPS;
            // Example: 5 becomes 4, giving a duration of 1 / 4 = 0.25; 1 becomes 0 and is raised
            // back to 1, which keeps the division away from zero.
            calculatedFPS -= 1;
            if (calculatedFPS < 1)
            {
                calculatedFPS = 1;
            }

            float wholeFrameDuration = 1.0f / calculatedFPS;
            ISystemProvider originSystemProvider = animModel.RawAnimation.OriginSystemProvider;
            IAssetCacheSystem assetCache = originSystemProvider.GetSystem<IAssetCacheSystem>();
            ObjectHandle<SpriteAnimation> animation = assetCache.LoadObject<SpriteAnimation>(animModel.RawAnimation.SerializedAssetId);

            foreach (ObjectHandle<SpriteAnimationFrame> frame in animation.Ref.AnimationFrames)
            {
                frame.Ref.FrameDuration = wholeFrameDuration;
            }
            animation.Ref.RefreshFrameDurations();

            animModel.CalculatedFPS = calculatedFPS;
            CalculatedFPS = calculatedFPS;
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
            this.sourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent is null) return;
            // Only code 102 is acted on: the returned value is cast to string (a non-string value
            // throws InvalidCastException), stored as the animation name, and then this screen
            // closes back to its own opener.
            switch(intent.IntCode)
            {
                case 102:
                    animModel.AnimationName = (string)intent.ResultValue;
                    sourceIntent.IntentResult = TransitionIntentResult.Unknown;
                    ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
                    break;
            }
        }
    }
}

/*
 * Holds the state behind the animation picker tile: it keeps a handle to the selected
 * SpriteAnimation, taken from the asset cache of the game that owns the edited value, and writes
 * each new choice back through a DirectionToAnimationValueAccessor. A click opens the
 * all-animations popup with a transition intent. When that screen returns a resolved intent with
 * the matching code, the new animation is stored, the caption refreshed and both the entity and
 * the animation are resaved. The editor's own asset cache and the loaded game's cache are kept
 * apart, and handles are always requested from the loaded one.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class DirectionAnimationSelectionVM : BasePropertyChangeNotifier, ITransitionEventDataContext
	{
        #region members

        private ISystemProvider systemProvider;
        private IAssetCacheSystem assetCache;
        private ScreenManager ScreenManager;

        private ObjectHandle<SpriteAnimation> animationValue;
        public ObjectHandle<SpriteAnimation> AnimationValue
        {
            get { return animationValue; }
            set
            {
                animationValue = value;
                // The value must be non-null, since its Ref is written back through the accessor
                // before listeners are notified.
                AnimationToChange.SetValue(value.Ref);
                NotifyPropertyChange(nameof(AnimationValue));
            }
        }

        private string animationNameShort;
        public string AnimationNameShort
        {
            // Only the returned text is cut by Truncate with a limit of 10; the field keeps the
            // full name.
            get { return StringFunctions.Truncate(animationNameShort, 10); }
            set
            {
                animationNameShort = value;
                NotifyPropertyChange(nameof(AnimationNameShort));
            }
        }

        private DirectionToAnimationValueAccessor AnimationToChange;

        IAssetCacheSystem loadedAssetCache;
        ISystemProvider LoadedGameEngine;
        EntityBase entity;

        #endregion

        #region init

        public DirectionAnimationSelectionVM(DirectionToAnimationValueAccessor animationToChange, EntityBase entity, ISystemProvider systemProvider)
		{
            this.entity = entity;

            AnimationToChange = animationToChange;
			this.systemProvider = systemProvider;
			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // The game that owns the current value supplies the cache, not the editor's own
            // provider, so selections resolve against that game's assets.
            LoadedGameEngine = animationToChange.GetValue().OriginSystemProvider;
            loadedAssetCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            //get a handle locally and update the string below
            animationValue = loadedAssetCache.RequestHandleForAsset<SpriteAnimation>(animationToChange.GetValue());
            AnimationNameShort = AnimationValue.Ref.AnimationName;

        }

		#endregion

		#region event handle

		public void SelectSprite_Pressed(object sender, ScreenLocationPressedArgs e)
		{
            // Claims the press for this tile by marking the input handled.
            e.InputSystem.Handled = true;
		}

        public void SelectSprite_Clicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;

            // The popup's view model receives the entity and the loaded game's provider rather
            // than the editor's, and becomes the popup's data context.
            var vm = new AllEntitySpriteAnimationsPopupVM("this action", entity, LoadedGameEngine, systemProvider);
            var popup = new AllEntitySpriteAnimationsPopup(systemProvider);
            popup.DataContext = vm;

            // The intent code is what TransitionReturnedWithIntentResult checks on return; sender
            // must be a UIControl, since it is cast for both its DataContext and its
            // ScreenManager.
            TransitionIntent intent = new TransitionIntent((int)TransitionIntents.AllAnimationPickerMenu, ((UIControl)sender).DataContext);
            ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, intent);
        }

        #endregion

        #region ITransitionEventDataContext

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // A null intent, an unresolved result or another code leaves the current animation
            // untouched.
            if (intent != null && intent.IntentResult == TransitionIntentResult.ResolvedIntent)
            {
                if (intent.IntCode == (int)TransitionIntents.AllAnimationPickerMenu)
                {
                    // ResultValue must be a SpriteAnimation, or this cast throws.
                    SpriteAnimation animationToUse = (SpriteAnimation)intent.ResultValue;
                    // Going through the property writes the choice back via the accessor before
                    // the two saves below, so they run after the edited value already holds the
                    // new animation.
                    AnimationValue = loadedAssetCache.RequestHandleForAsset<SpriteAnimation>(animationToUse);
                    AnimationNameShort = AnimationValue.Ref.AnimationName;
                    loadedAssetCache.ResaveAsset(entity, true);
                    loadedAssetCache.ResaveAsset(AnimationValue, true);
                }
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Only the screen manager is kept; the incoming intent is not stored.
            this.ScreenManager = screenManager;
        }

        #endregion
    }
}

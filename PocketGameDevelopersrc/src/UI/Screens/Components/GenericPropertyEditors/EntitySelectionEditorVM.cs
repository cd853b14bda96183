/*
 * Backs the prefab picker tile. It reads the current prefab handle through a
 * ConstantEvaluatorAccessor and, for display, looks up the prefab's CSpriteAnimator default
 * animation in the asset cache of the game that owns the entity. Clicking opens the entity picker
 * popup with an AllEntityPickerMenu intent; on a resolved return the chosen PrefabWrapper is
 * written back through the accessor and the preview and caption are rebuilt from its animator.
 * Only PrefabValue writes to the edited value, while AnimationValue and AnimationNameShort are
 * display state.
 */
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
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class EntitySelectionEditorVM : BasePropertyChangeNotifier, ITransitionEventDataContext
	{
        // Contains all the logic associated with selecting an entity prefab from a list

        #region members

        private ISystemProvider systemProvider;
        private IAssetCacheSystem assetCache;
        private ScreenManager ScreenManager;

        private ObjectHandle<PrefabWrapper> prefabValue;
        public ObjectHandle<PrefabWrapper> PrefabValue
		{
            get { return prefabValue; }
            set
			{
                prefabValue = value;
                // Unlike the animation properties, this setter writes the whole handle back
                // through the accessor before notifying listeners.
                PrefabToChange.SetValue(value);
                NotifyPropertyChange(nameof(PrefabValue));
			}
		}

        private ObjectHandle<SpriteAnimation> animationValue;
        public ObjectHandle<SpriteAnimation> AnimationValue
        {
            get { return animationValue; }
            set
            {
                animationValue = value;
                NotifyPropertyChange(nameof(AnimationValue));
            }
        }

        private string animationNameShort;
        public string AnimationNameShort
        {
            // Truncate with a limit of 10 only shortens what the caption reads; the field keeps
            // the full name.
            get { return StringFunctions.Truncate(animationNameShort, 10); }
            set
            {
                animationNameShort = value;
                NotifyPropertyChange(nameof(AnimationNameShort));
            }
        }

        private ConstantEvaluatorAccessor<ObjectHandle<PrefabWrapper>> PrefabToChange;

        IAssetCacheSystem loadedAssetCache;
        ISystemProvider LoadedGameEngine;
        EntityBase Entity;

        #endregion

        #region init

        public EntitySelectionEditorVM(ConstantEvaluatorAccessor<ObjectHandle<PrefabWrapper>> prefabToChange, EntityBase entity, ISystemProvider systemProvider)
		{
            Entity = entity;

            PrefabToChange = prefabToChange;
			this.systemProvider = systemProvider;
			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Handles come from the game that owns the entity, not the editor's provider, so
            // picked prefabs and animations resolve against that game's assets.
            LoadedGameEngine = entity.OriginSystemProvider;
            loadedAssetCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            // An empty selection shows no preview and the caption "Select"; otherwise the preview
            // comes from the prefab's default animation.
            if (prefabToChange.GetValue() != null)
            {
                // Requires the wrapped object to be an EntityBase carrying a CSpriteAnimator
                // component.
                EntityBase prefabToCheck = (EntityBase)PrefabToChange.GetValue().Ref.WrappedObject.BaseRef;

                // The animator's DefaultAnimation goes through RequestNewInstanceOfHandleForAsset,
                // and PrefabValue is not set here, so opening the editor writes nothing back.
                AnimationValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteAnimation>(prefabToCheck.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation);
                AnimationNameShort = AnimationValue.Ref.AnimationName;
            }
            else
			{
                AnimationValue = null;
                AnimationNameShort = "Select";
			}
		}

		#endregion

		#region event handle

		public void SelectEntity_Pressed(object sender, ScreenLocationPressedArgs e)
		{
            // Claims the press for this tile by marking the input handled.
            e.InputSystem.Handled = true;
		}

        public void SelectEntity_Clicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;

            // The picker gets the entity and the loaded game's provider; its EntityPickerModel,
            // not this view model, is the popup's data context.
            var vm = new EntityPickerModel("Select an object", Entity, LoadedGameEngine, systemProvider);
            var popup = new AllEntityPickerPopup(systemProvider);
            popup.DataContext = vm;

            // TransitionReturnedWithIntentResult only accepts results carrying this
            // AllEntityPickerMenu code; sender is cast to UIControl for its DataContext and
            // ScreenManager.
            TransitionIntent intent = new TransitionIntent((int)TransitionIntents.AllEntityPickerMenu, ((UIControl)sender).DataContext);
            ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, intent);
        }

        #endregion

        #region ITransitionEventDataContext

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // A null intent, an unresolved result or another code leaves the current prefab and
            // preview as they were.
            if (intent != null && intent.IntentResult == TransitionIntentResult.ResolvedIntent)
            {
                if (intent.IntCode == (int)TransitionIntents.AllEntityPickerMenu)
                {
                    // ResultValue must be a PrefabWrapper; the cast throws otherwise.
                    PrefabWrapper newEntity = (PrefabWrapper)intent.ResultValue;
                    // Setting PrefabValue first writes the choice back through the accessor; the
                    // lines below only refresh display state.
                    PrefabValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<PrefabWrapper>((PrefabWrapper)intent.ResultValue);
                    EntityBase prefabToCheck = (EntityBase)newEntity.WrappedObject.BaseRef;
                    // As at construction, the wrapped object must be an EntityBase with a
                    // CSpriteAnimator.
                    AnimationValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(prefabToCheck.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref);
                    AnimationNameShort = AnimationValue.Ref.AnimationName;
                }
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Only the screen manager is kept from the incoming transition.
            this.ScreenManager = screenManager;
        }

        #endregion
    }
}

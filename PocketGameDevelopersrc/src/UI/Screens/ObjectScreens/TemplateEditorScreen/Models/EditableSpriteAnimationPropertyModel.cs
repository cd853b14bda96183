/*
 * Binds a sprite-animation handle property to the template editor and reacts to screen
 * transitions. The wrapped property holds the handle as given, while the model keeps its own
 * instance for display. UpdateInternalValueForSpriteAnimation rebuilds that instance on
 * construction, on every set and when a transition returns. It is the single place where the old
 * instance is disposed and the change is announced.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EditableSpriteAnimationPropertyModel : EditablePropertyModel, ITransitionEventDataContext
    {
        Property<ObjectHandle<SpriteAnimation>> wrappedProperty;
        ObjectHandle<SpriteAnimation> internalNoCopyHandle;

        public ObjectHandle<SpriteAnimation> SpriteAnimationValue
        {
            get
            {
                return internalNoCopyHandle;
            }
            set
            {
                wrappedProperty.Value = value;
                UpdateInternalValueForSpriteAnimation(value);

            }
        }
        /// <summary>
        /// A new instance is requested from the origin provider's cache when the reference is
        /// valid, and from the loaded game's cache otherwise. Null clears the field. The old
        /// instance is disposed only after the new one is stored.
        /// </summary>
        void UpdateInternalValueForSpriteAnimation(ObjectHandle<SpriteAnimation> val)
        {
            ObjectHandle<SpriteAnimation> oldHandle = internalNoCopyHandle;
            if (val != null) {

                if (val.ReferenceIsValid)
                {
                    internalNoCopyHandle = val.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteAnimation>(val);
                }
                else
                {
                    internalNoCopyHandle = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteAnimation>(val);
                }
            }
            else
            {
                internalNoCopyHandle = val;
            }
            oldHandle?.DisposeHandle();


            NotifyPropertyChange("SpriteAnimationValue");
        }
        public EditableSpriteAnimationPropertyModel(Property<ObjectHandle<SpriteAnimation>> prop, ISystemProvider loadedGameEngine, string actualFriendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            UpdateInternalValueForSpriteAnimation(prop.Value);
            PropertyFriendlyName = actualFriendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }

        public void SetSpriteAnimation(SpriteAnimation spriteAnim)
        {
     
            // Setting SpriteAnimationValue writes this cache handle into the property and then
            // makes the model's own instance from it.
            SpriteAnimationValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(spriteAnim);
        }

        /// <summary>
        /// Raises the change notification without rebuilding or replacing the handle.
        /// </summary>
        public void UpdateSpriteAnimationValue()
        {
            NotifyPropertyChange("SpriteAnimationValue");
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // Re-reads the wrapped property rather than the intent, so whatever the property holds
            // after the other screen returns is re-instanced and shown. The intent's result is not
            // examined.
            UpdateInternalValueForSpriteAnimation(wrappedProperty.Value);
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
        }
    }
}

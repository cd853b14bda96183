/*
 * Binds a single-prefab engine property to the template editor and keeps two handles for display:
 * a separate instance of the prefab handle and a handle to that prefab's default sprite animation.
 * Writes go into the wrapped property, while the model holds its own handle instance requested
 * from the asset cache and disposes whichever handle it replaces. SetObject and nullObject change
 * both handles together and keep HasValue in step with them.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EditableObjectPropertyModel : EditablePropertyModel
    {
        /// <summary>
        /// A handle instance owned by this model, separate from the one stored in the wrapped
        /// property; the model disposes it when it is replaced.
        /// </summary>
        ObjectHandle<PrefabWrapper> internalNoCopyHandle;
        ObjectHandle<SpriteAnimation> spriteAnimationValue;
        Property<ObjectHandle<PrefabWrapper>> wrappedProperty;

        //this is the Prefab itself
        public ObjectHandle<PrefabWrapper> ObjectValue
        {
            get
            {
                return internalNoCopyHandle;
            }
            set
            {
                // The property receives the caller's handle as is, and the model then requests its
                // own instance of it.
                wrappedProperty.Value = value;

                ObjectHandle<PrefabWrapper> oldHandle = internalNoCopyHandle;
                if (value != null)
                {

                    // If the reference is valid, a new instance is requested from the cache of the
                    // system provider the asset came from; otherwise the loaded game's cache is
                    // used.
                    if (value.ReferenceIsValid)
                    {
                        internalNoCopyHandle = value.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<PrefabWrapper>(value);
                    }
                    else
                    {
                        internalNoCopyHandle = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<PrefabWrapper>(value);
                    }
                }
                else
                {
                    internalNoCopyHandle = value;
                }
                // The old handle is disposed only after the new one has been assigned, so the
                // field never holds a disposed handle. A null value clears the field and disposes
                // the old handle.
                oldHandle?.DisposeHandle();
                NotifyPropertyChange("SpriteAnimationValue");
            }
        }

        public ObjectHandle<SpriteAnimation> SpriteAnimationValue
        {
            get
            {
                return spriteAnimationValue;
            }
            set
            {
                spriteAnimationValue = value;

                NotifyPropertyChange("SpriteAnimationValue");
            }
        }
        public EditableObjectPropertyModel(Property<ObjectHandle<PrefabWrapper>> prop, ISystemProvider loadedGameEngine, string actualFriendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;

            if (wrappedProperty.Value == null)
            {
                spriteAnimationValue = null;

                // With no prefab, both handles stay null.
                HasValue = false;
            }
            else
            {

                if (wrappedProperty.Value.ReferenceIsValid)
                {
                    internalNoCopyHandle = wrappedProperty.Value.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<PrefabWrapper>(wrappedProperty.Value);
                }
                else
                {
                    internalNoCopyHandle = loadedGameEngine.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<PrefabWrapper>(wrappedProperty.Value);
                }
                // The sprite animation is read from the prefab entity's CSpriteAnimator default
                // animation and re-instanced through the loaded game's cache.
                EntityBase entity = wrappedProperty.Value.Ref.WrappedObject.BaseRef as EntityBase;
                spriteAnimationValue = loadedGameEngine.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteAnimation>(entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation);
                HasValue = true;
            }
            PropertyFriendlyName = actualFriendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }
        public void SetObject(PrefabWrapper objectToSet)
        {
            // The ObjectValue setter stores this handle in the property and keeps a new instance
            // for the model. The animation is then swapped to the new prefab's default animation.
            ObjectValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<PrefabWrapper>(objectToSet);
            EntityBase entity = objectToSet.WrappedObject.BaseRef as EntityBase;
            SetSpriteAnimation(entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref);
            HasValue = true;
        }
        /// <summary>
        /// Clears the selection. The old animation handle is saved first, so it can be disposed
        /// after SpriteAnimationValue has been set to null and listeners have been notified. The
        /// ObjectValue setter disposes the prefab handle itself.
        /// </summary>
        public void nullObject()
        {
            ObjectHandle<SpriteAnimation> oldAnim = SpriteAnimationValue;
            SpriteAnimationValue = null;
            ObjectValue = null;
            oldAnim?.DisposeHandle();
            HasValue = false;
        }
        public void SetSpriteAnimation(SpriteAnimation spriteAnim)
        {
            // Follows the same order as the prefab handle: take the new cache handle, publish it,
            // then dispose the old one.
            ObjectHandle<SpriteAnimation> oldAnim = SpriteAnimationValue;
            SpriteAnimationValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(spriteAnim);
            oldAnim?.DisposeHandle();
        }
    }
}

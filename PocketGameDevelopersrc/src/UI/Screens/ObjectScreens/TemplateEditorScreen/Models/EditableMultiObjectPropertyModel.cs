/*
 * Binds a list-of-prefabs engine property to the editor UI and tracks one sprite animation handle,
 * taken from a prefab's CSpriteAnimator default animation. The list is read and written straight
 * through the wrapped property. SetObject replaces one slot with a handle from the loaded game's
 * asset cache and then swaps the tracked animation to the new prefab's default. Each setter raises
 * a change notification under its own name.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EditableMultiObjectPropertyModel : EditablePropertyModel
    {
        Property<List<ObjectHandle<PrefabWrapper>>> listForObjects;
        int indexOfCurrentProperty;
        ObjectHandle<SpriteAnimation> spriteAnimationValue;
        public List<ObjectHandle<PrefabWrapper>> ListForObjects
        {
            get
            {
                return listForObjects.Value;
            }
            set
            {
                listForObjects.Value = value;

                NotifyPropertyChange("ListForObjects");
            }
        }

        public int IndexOfCurrentProperty { get { return indexOfCurrentProperty; } set { indexOfCurrentProperty = value; NotifyPropertyChange("IndexOfCurrentProperty"); } }

        public ObjectHandle<SpriteAnimation> SpriteAnimationValue { get { return spriteAnimationValue; } set { spriteAnimationValue = value; NotifyPropertyChange("SpriteAnimationValue"); } }

        public EditableMultiObjectPropertyModel(Property<List<ObjectHandle<PrefabWrapper>>> prop, ISystemProvider loadedGameEngine, string actualFriendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            listForObjects = prop;

            // With no list, no animation is tracked and HasValue is cleared.
            if (listForObjects.Value == null)
            {
                spriteAnimationValue = null;
                HasValue = false;
            }
            else
            {
                // Each pass overwrites spriteAnimationValue, so the animation of the last prefab
                // in the list is the one kept, and an empty list leaves it unset. Every prefab is
                // cast to EntityBase and its CSpriteAnimator is read.
                foreach (ObjectHandle<PrefabWrapper> handle in listForObjects.Value)
                {
                
                    EntityBase entity = handle.Ref.WrappedObject.BaseRef as EntityBase;

                    spriteAnimationValue = entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation;
                }
            }
            PropertyFriendlyName = actualFriendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }
        public void SetObject(int index, PrefabWrapper objectToSet)
        {
            // The index must already exist, because the list indexer replaces a slot rather than
            // appending. The slot is written through the getter, so the ListForObjects setter and
            // its notification are not involved.
            ListForObjects[index] = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<PrefabWrapper>(objectToSet);
            EntityBase entity = objectToSet.WrappedObject.BaseRef as EntityBase;
            SetSpriteAnimation(entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref);
        }
        public void SetSpriteAnimation(SpriteAnimation spriteAnim)
        {
            
            // The animation is wrapped in a handle from the loaded game's asset cache, and the
            // setter notifies listeners.
            SpriteAnimationValue = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(spriteAnim);
        }
    }
}

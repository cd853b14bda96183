/*
 * Sets up a decoration entity from two saved property-bag values: a default sprite animation and a
 * uniform scale. InitializePropertyBag creates and caches these properties only on its first call.
 * On every call it also applies the scale to the transform and starts the default animation when a
 * valid handle is set. Update does nothing more than retry that setup while propBag is null.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CDecorationBehavior : CScriptable
    {
        private ObjectHandle<CPropertyBag> propBag;

        public CDecorationBehavior(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();

        }

        public const string PropertyBagNameDecorationDefaultAnimation = "Decoration_Default_Animation";
        Property<ObjectHandle<SpriteAnimation>> defaultAnimationProperty;

        public const string PropertyBagNameScaleProperty = "DecorScaleProperty";

        Property<float> scaleProperty;

        bool propertyBagInitialized = false;

        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {

                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();

                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDecorationDefaultAnimation, "", "", true, false, false, null); 
                propBag.Ref.FriendlyNameMapping[PropertyBagNameDecorationDefaultAnimation] = "Default      ";
                defaultAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDecorationDefaultAnimation, false);


                //This is used to adjust the titling for the property when it's displayed
                propBag.Ref.CreateProperty<float>(PropertyBagNameScaleProperty, "", "", true, false, false, 1f);
                propBag.Ref.FriendlyNameMapping[PropertyBagNameScaleProperty] = "Scale      ";
                // Files the scale property under the physics category rather than with the
                // animation property.
                propBag.Ref.PropertyCategory[PropertyBagNameScaleProperty] = "CPropBagCategory_physics";
                scaleProperty = propBag.Ref.GetProperty<float>(PropertyBagNameScaleProperty, false);
            }

            //Let everyone know the property bag has been initialized.
            propertyBagInitialized = true;

            // Falls back to a scale of 1 when the property is missing.
            float scale = 1f;
            if (scaleProperty != null)
            {
                scale = scaleProperty.Value;
            }

            // Clamps small values so the sprite neither vanishes nor flips; for example 0.05, 0 or
            // -2 all become 0.1.
            if (scale < 0.1f)
            {
                scale = 0.1f;
            }
            // X and Y both take the scale while Z stays at 1.
            EntityHandle.Ref.GetComponent<CTransform>().Ref.SetScale(new Vector3(scale, scale, 1f));

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (animator != null)
            {
                if (defaultAnimationProperty.Value != null && defaultAnimationProperty.Value.ReferenceIsValid)
                {
                    animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(defaultAnimationProperty.Value.Ref);
                    animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);

                }
            }
        }

        /// <summary>
        /// Retries setup while there is no property bag; once one exists, Update does nothing
        /// beyond the base call.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }

            }



        }




    }
}

/*
 * Decoration component that exposes one default animation in the entity's property bag and plays
 * it on the entity's sprite animator. OnAdded attempts the setup; if the entity has no bag yet,
 * InitializePropertyBag returns early without marking itself done, and Update retries each frame
 * until a bag is found. Once the property is bound, later calls skip creation and only restart the
 * default animation when one is assigned. Update does nothing beyond the base call and this retry.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CTilesetObject : CScriptable
    {
        /// <summary>
        /// Null until a bag is found; Update uses that to decide whether to retry setup.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;

        #region Property Bag Fields

        // The animation that plays while the object is idle
        public const string PropertyBagNameDecorationDefaultAnimation = "Tileset_Default_Animation";

        #endregion

        // The property handle objects

        private Property<ObjectHandle<SpriteAnimation>> defaultAnimationProperty;

        /// <summary>
        /// Left false by the early return, so a later retry still creates the property and its
        /// label.
        /// </summary>
        private bool propertyBagInitialized;

        public CTilesetObject(ISystemProvider systemProvider)
            : base(systemProvider)
        {
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            InitializePropertyBag();
        }

        #region Property Bag Methods

        public void InitializePropertyBag()
        {
            if (!this.propertyBagInitialized)
            {
                // Pull out the property bag, as we need it a lot

                this.propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

                if (this.propBag == null)
                {
                    return; // retried from Update until a bag exists
                }

                // Defaults to null, so no animation plays until one is assigned in the bag.
                this.propBag.Ref.CreateProperty(CTilesetObject.PropertyBagNameDecorationDefaultAnimation, "", "", true, false, false, (ObjectHandle<SpriteAnimation>)null);
                this.propBag.Ref.FriendlyNameMapping[CTilesetObject.PropertyBagNameDecorationDefaultAnimation] = "Default      ";

                this.defaultAnimationProperty =
                    this.propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CTilesetObject.PropertyBagNameDecorationDefaultAnimation, false);
            }

            // Reached only once a bag exists, so the flag marks the property as created.
            this.propertyBagInitialized = true;

            // The handle is checked before Ref is read, so an entity without an animator is
            // skipped rather than failing.
            ObjectHandle<CSpriteAnimator> animatorHandle = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>();
            CSpriteAnimator animator = animatorHandle != null ? animatorHandle.Ref : null;

            // Only a set, valid animation is used; the asset cache supplies the handle stored as
            // the animator's default and then started.
            if (animator != null && this.defaultAnimationProperty.Value != null && this.defaultAnimationProperty.Value.ReferenceIsValid)
            {
                animator.DefaultAnimation =
                    this.systemProvider.GetSystem<IAssetCacheSystem>()
                        .RequestHandleForAsset(this.defaultAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }

        #endregion

        public override void Update(GameTime time)
        {
            base.Update(time);

            // Retries setup for entities whose bag was missing when the component was added.
            if (this.propBag == null)
            {
                this.InitializePropertyBag();

                if (this.propBag == null)
                {
                    return; // we still need one
                }
            }
        }
    }
}

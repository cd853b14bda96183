/*
 * Tracks which UI control holds focus, as an ObjectHandle kept in a property that
 * InitializeProperties creates, so it must run before any focus member is used. Focus clears any
 * earlier focus, stores a handle obtained from the asset cache system, flags the control as
 * focused and marks each ancestor as containing focus. ClearFocus undoes those flags along the
 * same parent chain.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI
{
    public class FocusManager : BaseObject
    {
        public const string PropertyNameCurrentlyFocussedControl = "UICurrentlyFocussedControl";
        private PropertyMetadata<ObjectHandle> CurrentlyFocussedControlMetadata;
        private Property<ObjectHandle> CurrentlyFocussedControlProperty;

        public ObjectHandle CurrentlyFocussedControl
        {
            get { return CurrentlyFocussedControlProperty.Value; }
            set { CurrentlyFocussedControlProperty.Value = value; }
        }

        private IAssetCacheSystem assetCacheSystem;

        public FocusManager(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentlyFocussedControlMetadata = this.CreateProperty<ObjectHandle>(PropertyNameCurrentlyFocussedControl, "category", "description", true, "Template", null);
            CurrentlyFocussedControlProperty = this.GetProperty<ObjectHandle>(CurrentlyFocussedControlMetadata, false);
        }

        /// <summary>
        /// Does nothing when no handle is stored or the stored handle is no longer valid; in the
        /// second case the stale handle stays in place.
        /// </summary>
        public void ClearFocus()
        {
            if(CurrentlyFocussedControl != null && CurrentlyFocussedControl.ReferenceIsValid)
            {
                UIControl c = (UIControl)CurrentlyFocussedControl.BaseRef;
                c.IsFocussed = false;

                ObjectHandle pos = c.Parent;
                // Walks upward through parents until a null or invalid handle ends the chain.
                while(pos!=null && pos.ReferenceIsValid)
                {
                    UIControl control = pos.BaseRef as UIControl;
                    control.IsFocusWithin = false;
                    pos = control.Parent;
                }
                CurrentlyFocussedControl = null;
            }
        }

        public bool Focus(UIControl toFocus)
        {
            // A control that cannot take focus is refused before the current focus is touched, so
            // the previous focus survives.
            if (!toFocus.IsFocussable)
                return false;

            this.ClearFocus();
            CurrentlyFocussedControl = assetCacheSystem.RequestHandleForAsset(toFocus);
            toFocus.IsFocussed = true;
            ObjectHandle pos = toFocus.Parent;
            while(pos!=null && pos.ReferenceIsValid)
            {
                UIControl control = pos.BaseRef as UIControl;
                control.IsFocusWithin = true;
                pos = control.Parent;
            }
            return true;
        }
    }
}

/*
 * Follows whatever ObjectHandle a property currently holds and re-raises its events. A caller can
 * subscribe once and keep receiving reference-change, load and unload notices as the property's
 * value is swapped. On each property change it moves its handle subscriptions from the old handle
 * to the new one. It then raises property-changed, reference-changed and either a loaded or an
 * unloaded event, in that order. HandleDispose detaches it from both the handle and the property.
 */
using CaldaTra.Engine.Properties;
using System;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Referencing
{
    public class ObjectHandlePropertyListener
    {
        /// <summary>
        /// The events use explicit accessors over private backing fields, so the listener can raise
        /// them and ReferenceChanged can run code on subscribe.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged { add { propertyChanged += value; } remove { propertyChanged -= value; } }
        event EventHandler<PropertyChangedEventArgs> propertyChanged;

        public event EventHandler<ReferenceChangedEventArgs> ReferenceChanged {
            add {
                referenceChanged += value;
                if(ObjectHandleIsValid) {
                    // A new subscriber is called at once with the current handle's reference as
                    // the new value and null as the old one, so it need not read the current state
                    // separately.
                    value(propertyValueAsHandle, new ReferenceChangedEventArgs(propertyValueAsHandle, null, propertyValueAsHandle.BaseRef));
                }
            }
            remove {
                referenceChanged -= value;
            }
        }
        event EventHandler<ReferenceChangedEventArgs> referenceChanged;

        public event EventHandler HandleLoaded { add { handleLoaded += value; } remove { handleLoaded -= value; } }
        event EventHandler handleLoaded;
        public event EventHandler HandleUnloaded { add { handleUnloaded += value; } remove { handleUnloaded -= value; } }
        event EventHandler handleUnloaded;

        Property propertyListeningTo;

        /// <summary>
        /// The validity properties build on each other: a property, then a handle as its value,
        /// then a reference in the handle, and finally a loaded reference.
        /// </summary>
        public bool PropertyIsValid { get => propertyListeningTo != null; }
        public bool ObjectHandleIsValid { get => PropertyIsValid && propertyListeningTo.BaseValue != null; }
        public bool HandleReferenceIsValid { get => ObjectHandleIsValid && propertyValueAsHandle.BaseRef != null; }
        public bool ReferenceIsLoaded { get => HandleReferenceIsValid && propertyValueAsHandle.HasLoaded; }

        /// <summary>
        /// Null when there is no handle, or when the value is not an ObjectHandle.
        /// </summary>
        ObjectHandle propertyValueAsHandle { get => ObjectHandleIsValid ? propertyListeningTo.BaseValue as ObjectHandle : null; }

        public ObjectHandlePropertyListener(Property propertyToListenTo)
        {
            propertyListeningTo = propertyToListenTo;
            propertyListeningTo.BasePropertyChanged += PropertyToListenTo_PropertyChanged;
            // Handle events are hooked whenever a handle is present, even one without a reference
            // yet, so a reference assigned later is followed.
            if (ObjectHandleIsValid)
            {
                propertyValueAsHandle.BaseReferenceChanged += HandleValue_ReferenceChanged;
                propertyValueAsHandle.ObjectLoaded += HandleValue_Loaded;
                propertyValueAsHandle.ObjectUnloaded += HandleValue_Unloaded;
                propertyValueAsHandle.HandleDisposed += PropertyHandle_HandleDisposed;
            }
        }

        public void HandleDispose()
        {
            ObjectHandle asHandle = propertyValueAsHandle;
            if (asHandle != null)
            {
                asHandle.BaseReferenceChanged -= HandleValue_ReferenceChanged;
                asHandle.ObjectLoaded -= HandleValue_Loaded;
                asHandle.ObjectUnloaded -= HandleValue_Unloaded;
                asHandle.HandleDisposed -= PropertyHandle_HandleDisposed;
            }

            if (propertyListeningTo != null)
            {
                propertyListeningTo.BasePropertyChanged -= PropertyToListenTo_PropertyChanged;
            }
        }

        private void PropertyHandle_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
        {
            // Unhooks only the disposed handle. The property subscription remains, so a handle
            // assigned to the property later is picked up.
            ObjectHandle asHandle = (ObjectHandle)sender;
            asHandle.BaseReferenceChanged -= HandleValue_ReferenceChanged;
            asHandle.ObjectLoaded -= HandleValue_Loaded;
            asHandle.ObjectUnloaded -= HandleValue_Unloaded;
            asHandle.HandleDisposed -= PropertyHandle_HandleDisposed;
        }

        private void PropertyToListenTo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ObjectHandle oldHandle = e.BaseOldValue as ObjectHandle;
            ObjectHandle newHandle = e.BaseNewValue as ObjectHandle;

            // The old reference is read before unhooking, so the combined event reports what the
            // property pointed at.
            ISerializableReferenceAsset oldReference = null;
            if (oldHandle != null)
            {
                oldReference = oldHandle.BaseRef;
                oldHandle.BaseReferenceChanged -= HandleValue_ReferenceChanged;
                oldHandle.ObjectLoaded -= HandleValue_Loaded;
                oldHandle.ObjectUnloaded -= HandleValue_Unloaded;
                oldHandle.HandleDisposed -= PropertyHandle_HandleDisposed;
            }

            ISerializableReferenceAsset newReference = null;
            if (newHandle != null)
            {
                newReference = newHandle.BaseRef;
                newHandle.BaseReferenceChanged += HandleValue_ReferenceChanged;
                newHandle.ObjectLoaded += HandleValue_Loaded;
                newHandle.ObjectUnloaded += HandleValue_Unloaded;
                newHandle.HandleDisposed += PropertyHandle_HandleDisposed;
            }

            if (propertyChanged != null)
            {
                propertyChanged(sender, e);
            }

            if (referenceChanged != null)
            {
                // Sent with the new handle as sender, which is null when the property was cleared.
                referenceChanged(newHandle, new ReferenceChangedEventArgs(newHandle, oldReference, newReference));
            }

            // A cleared property, or a handle whose reference has not loaded, raises
            // HandleUnloaded, with a null sender in the cleared case.
            if (newHandle != null && newHandle.HasLoaded)
            {
                if (handleLoaded != null)
                {
                    handleLoaded(newHandle, new EventArgs());
                }
            }
            else
            {
                if (handleUnloaded != null)
                {
                    handleUnloaded(newHandle, new EventArgs());
                }
            }
        }

        private void HandleValue_ReferenceChanged(object sender, ReferenceChangedEventArgs e)
        {
            if (referenceChanged != null)
            {
                referenceChanged(sender, e);
            }

            // Here the loaded and unloaded events carry the handle's asset as sender.
            // HandleValue_Loaded passes on the sender the asset raised with, and the
            // property-change path sends the handle.
            if (e.BaseObjectHandleChanged.HasLoaded)
            {
                if (handleLoaded != null)
                {
                    handleLoaded(e.BaseObjectHandleChanged.BaseRef, new EventArgs());
                }
            }
            else
            {
                if (handleUnloaded != null)
                {
                    handleUnloaded(e.BaseObjectHandleChanged.BaseRef, new EventArgs());
                }
            }
        }

        private void HandleValue_Loaded(object sender, EventArgs e)
        {
            if (handleLoaded != null)
            {
                handleLoaded(sender, e);
            }
        }

        private void HandleValue_Unloaded(object sender, EventArgs e)
        {
            if (handleUnloaded != null)
            {
                handleUnloaded(sender, e);
            }
        }
    }
}

/*
 * Resolves a typed value for one owning object from three sources, in this order: local data
 * stored on the owner, a property on a template object, and the metadata default. The template is
 * found through an object handle held in the owner property named by
 * Metadata.InheritancePropertyName. The owner's data is cached after the first lookup.
 * TemplateChanged moves a subscription from the old template's property to the new one, so
 * template edits reach this property's listeners unless a local value hides them. HandleDisposed
 * removes that subscription. Every notification goes through FirePropertyChangedEvents.
 */
using System;
using System.Collections;
using System.Reflection;

using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.Properties
{
    public class Property<T> : Property
    {
        /// <summary>
        /// Fires when the value of this property changes, either on this entity or an inherited one.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<T>> PropertyChanged;

        /// <summary>
        /// Null means the owner's data has not been looked up yet, or ResetToDefault has cleared
        /// it. Once it is set, reads use only this data or the metadata default.
        /// </summary>
        private PropertyData<T> cachedPropertyValues;
        public PropertyMetadata<T> Metadata { get; private set; }

        /// <summary>
        /// The template that this value has last inherited from for change tracking
        /// </summary>
        private Referencing.BaseObject currentTemplateObject;

        public Property(Referencing.BaseObject owner, PropertyMetadata<T> metadata) : base (owner, metadata) {
            Metadata = metadata;
            cachedPropertyValues = null;
        }

        public void ResetToDefault() {
            // The value is read before and after the reset, so the event reports the real
            // transition. For example, a local 5 over a metadata default of 0 fires (5, 0).
            T oldValue = Value;
            if (Owner.TryGetPropertyData(Metadata.PropertyId, out PropertyData<T> ownerData)) {
                // The data entry stays on the owner, only flagged, so later reads find it and fall
                // through to the metadata default.
                ownerData.HasLocalValue = false;
            }
            // Clearing the cache forces the next read to look up the owner's data again.
            cachedPropertyValues = null;
            T newValue = Value;

            if (ValueSourceType != ValueSource.Local) {
                FirePropertyChangedEvents(this, oldValue, newValue);
            }
        }

        public T Value {
            get {
                // Get the first available value from a list of possible value sources in this order:
                // 1) Local Value - Value explicitly set on this property instance.
                // 2) Template Value - Value from property explicitly set on this object's template.
                // 3) Default Value - Value defined by the most base of entities, usually the metadata.
                if (cachedPropertyValues != null) {
                    if (cachedPropertyValues.HasLocalValue) {
                        return cachedPropertyValues.Value;
                    }
                }
                else {
                    if (Owner.TryGetPropertyData(Metadata.PropertyId, out PropertyData<T> val)) {
                        cachedPropertyValues = val;
                        if (val.HasLocalValue) {
                            return val.Value;
                        }
                    }
                    else {
                        // The template is consulted only when the owner has no data entry at all.
                        // The template's own Value may climb further up its own chain.
                        if (TryGetInheritedProperty(out Property<T> inheritedProperty)) {
                            return inheritedProperty.Value;
                        }
                    }
                }
                return Metadata.DefaultValueTyped;
            }
            set {
                // Captured before writing so the event can report the previous value.
                T oldValue = Value;

                if (cachedPropertyValues != null) {
                    cachedPropertyValues.Value = value;
                    cachedPropertyValues.HasLocalValue = true;
                }
                else {
                    if (Owner.TryGetPropertyData<T>(Metadata.PropertyId, out PropertyData<T> val)) {
                        val.Value = value;
                        val.HasLocalValue = true;
                    }
                    else {
                        // The first local write creates the owner's data entry and caches it, so
                        // later reads skip the lookup.
                        val = new PropertyData<T>();
                        val.HasLocalValue = true;
                        val.Value = value;
                        Owner.SetPropertyData(Metadata.PropertyId, val);
                        cachedPropertyValues = val;
                    }
                }

                // No equality check is made, so writing the same value again still notifies
                // listeners.
                if (PropertyChanged != null || HasBasePropertyChangedListener) {
                    FirePropertyChangedEvents(this, oldValue, value);
                }
            }
        }

        public override void TemplateChanged(Referencing.BaseObject oldTemplate, Referencing.BaseObject newTemplate, string inheritedParentName) {
            // A property with no inheritance name that is not transient ignores template changes
            // completely.
            if (string.IsNullOrEmpty(Metadata.InheritancePropertyName) && !Metadata.IsTransient) {
                return;
            }
            if (string.IsNullOrEmpty(Metadata.InheritancePropertyName) && Metadata.IsTransient) {
                IEnumerable transientAsEnumerable = Value as IEnumerable;
            }

            // Only the inheritance property this property is tied to reacts; a call for any other
            // parent name returns here.
            if (!string.Equals(Metadata.InheritancePropertyName, inheritedParentName)) {
                return;
            }

            // All three start as the current value, so a side that has no template property
            // compares equal to it.
            T oldTemplateValue = Value;
            T newTemplateValue = Value;
            T oldValueLowest = Value;

            if (oldTemplate != null) {
                Property<T> templateProperty = oldTemplate.GetProperty(Metadata, createOnMissing: false);
                if (templateProperty != null) {
                    oldTemplateValue = templateProperty.Value; // Should resolve to the lowest inherited value as well.
                    templateProperty.PropertyChanged -= TemplateProperty_PropertyChanged;
                }
            }
            else if (ValueSourceType == ValueSource.Template) {
                // With no old template while the value comes from a template, the old side becomes
                // default(T), so the switch is reported as a change from the default.
                oldTemplateValue = default(T);
            }

            if (newTemplate != null) {
                Property<T> templateProperty = newTemplate.GetProperty(Metadata, createOnMissing: false);
                if (templateProperty != null) {
                    newTemplateValue = templateProperty.Value;
                    // The subscription forwards the new template's later edits through
                    // TemplateProperty_PropertyChanged.
                    templateProperty.PropertyChanged += TemplateProperty_PropertyChanged;
                }
            }
            currentTemplateObject = newTemplate;
            
            bool shouldEvent = true;

            var tinfo = typeof(T).GetTypeInfo();
            // Value types are compared with Equals and reference types by identity, so two
            // distinct but equal objects still fire an event. For example, ints 3 and 3 fire
            // nothing.
            if (tinfo.IsValueType) {
                if (oldTemplateValue.Equals(newTemplateValue)) {
                    shouldEvent = false;
                }
            }
            else {
                if (ReferenceEquals(oldTemplateValue, newTemplateValue)) {
                    shouldEvent = false;
                }
            }

            // A local value hides the template swap, so listeners see no change.
            if (shouldEvent && ValueSourceType != ValueSource.Local) {
                FirePropertyChangedEvents(this, oldTemplateValue, newTemplateValue);
            }
        }

        public override void HandleDisposed()
        {
            // Unsubscribe the previous template
            if (currentTemplateObject != null) {
                // The lookup passes createOnMissing false, so disposal does not add a property to
                // the template.
                Property<T> templateProperty = currentTemplateObject.GetProperty(Metadata, createOnMissing: false);
                if (templateProperty != null) {
                    templateProperty.PropertyChanged -= TemplateProperty_PropertyChanged;
                }
            }
        }

        private void TemplateProperty_PropertyChanged(object source, PropertyChangedEventArgs<T> args) {
            // A local value shadows the template, so template edits are not passed on.
            if (ValueSourceType == ValueSource.Local) {
                return;
            }
            // The forwarded args name this property as their origin but carry the template's old
            // and new values.
            FirePropertyChangedEvents(this, args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Fires the PropertyChanged and the BasePropertyChange events on this property.
        /// </summary>
        private void FirePropertyChangedEvents(Property<T> originProperty, T oldValue, T newValue) {
            // For a non-nullable value type this test is never true. For reference types, null to
            // null returns with no event.
            if (oldValue == null && newValue == null) {
                return;
            }
            if (PropertyChanged != null || HasBasePropertyChangedListener) {
                // One args instance is shared by the typed and untyped events.
                var eventArgs = new PropertyChangedEventArgs<T>(originProperty, oldValue, newValue);
                if (PropertyChanged != null) {
                    PropertyChanged(this, eventArgs);
                }
                if (HasBasePropertyChangedListener) {
                    FireBasePropertyChanged(eventArgs);
                }
            }
        }

        public override object BaseValue {
            get {
                return Value;
            }
            set {
                // A boxed value of another type throws on the cast, and null cannot be unboxed
                // into a value-type T.
                Value = (T)value;
            }
        }

        public override Type ValueType {
            get {
                return typeof(T);
            }
        }

        public override ValueSource ValueSourceType {
            get {
                // Owner data without a local flag reports Default even when a template exists,
                // because the template branch runs only when there is no data entry. This matches
                // the Value getter.
                if (Owner.TryGetPropertyData(Metadata.PropertyId, out PropertyData<T> val)) {
                    if (val.HasLocalValue) {
                        return ValueSource.Local;
                    }
                }
                else {
                    if (TryGetInheritedProperty(out var inherited)) {
                        return ValueSource.Template;
                    }
                }

                return ValueSource.Default;
            }
        }

        /// <summary>
        /// Finds this entities inheritance parent if it exists and is of this type.
        /// </summary>
        /// <param name="inheritedProperty">The parent property if it was found.</param>
        private bool TryGetInheritedProperty(out Property<T> inheritedProperty) {
            // The chain runs from the owner's inheritance property, to its BaseValue as an
            // ObjectHandle, to a valid handle's BaseRef as a BaseObject, to that object's property
            // with the same metadata.
            if (!string.IsNullOrEmpty(Metadata.InheritancePropertyName)) {
                Property parentReferenceProperty = Owner.GetProperty(Metadata.InheritancePropertyName, createOnMissing: false); // reference properties ARE NOT supposed to inherit a value if it wasn't previously valid. So the parent property isn't validated inside of TemplateProperty_PropertyChanged, See TemplateChanged.
                if (parentReferenceProperty != null) {
                    ObjectHandle inheritHandle = parentReferenceProperty.BaseValue as ObjectHandle;
                    if (inheritHandle != null && inheritHandle.ReferenceIsValid) {
                        if (inheritHandle.BaseRef is BaseObject template) {
                            Property<T> templateProperty = template.GetProperty(Metadata, false);
                            if (templateProperty == null) {
                                // When the template lacks this property, a fresh one with the same
                                // metadata is returned, so a resolved template always yields a
                                // property.
                                templateProperty = new Property<T>(
                                    (BaseObject)Owner.Template.BaseRef,
                                    Metadata
                                );
                            }
                            inheritedProperty = templateProperty;
                            return true;
                        }
                    }
                }
            }
            // Any missing link in the chain ends here, with no inherited property.
            inheritedProperty = null;
            return false;
        }

    }
}

/*
 * Describes a newly created property: its owner, its metadata and the property itself. The untyped
 * fields are always filled, and the generic subclass adds typed views of the same objects.
 */
using System;

namespace CaldaTra.Engine.Properties
{
    public class PropertyCreatedEvent : EventArgs {
        public Referencing.BaseObject PropertyOwner { get; set; }
        public PropertyMetadata BaseMetadata { get; set; }
        public Property BaseProperty { get; set; }

        public PropertyCreatedEvent(Referencing.BaseObject propertyOwner, PropertyMetadata baseMetadata, Property baseProperty) {
            PropertyOwner = propertyOwner;
            BaseMetadata = baseMetadata;
            BaseProperty = baseProperty;
        }
    }

    public class PropertyCreatedEvent<T> : PropertyCreatedEvent {
        public PropertyMetadata<T> Metadata { get; set; }
        public Property<T> Property { get; set; }

        /// <summary>
        /// The typed metadata and property are passed to the base as well, so both views refer to
        /// the same objects.
        /// </summary>
        public PropertyCreatedEvent(Referencing.BaseObject propertyOwner, PropertyMetadata<T> metadata, Property<T> property) : base(propertyOwner, metadata, property) {
            Metadata = metadata;
            Property = property;
        }
    }
}

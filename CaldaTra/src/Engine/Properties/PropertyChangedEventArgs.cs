/*
 * Carries the property that changed and its old and new values for change events. The untyped base
 * serves listeners of Property's object-typed event, and the generic subclass serves Property<T>'s
 * typed event.
 */
using System;

namespace CaldaTra.Engine.Properties
{
    public abstract class PropertyChangedEventArgs : EventArgs
    {
        public Property BasePropertyChanged { get; set; }
        public object BaseOldValue { get; set; }
        public object BaseNewValue { get; set; }

        public PropertyChangedEventArgs(Property property, object oldValue, object newValue) {
            BasePropertyChanged = property;
            BaseOldValue = oldValue;
            BaseNewValue = newValue;
        }
    }

    public class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        public Property<T> PropertyChanged { get; set; }
        public T OldValue { get; set; }
        public T NewValue { get; set; }

        /// <summary>
        /// The same values go to the base as objects, so a single instance answers typed and
        /// untyped listeners alike.
        /// </summary>
        public PropertyChangedEventArgs(Property<T> property, T oldValue, T newValue) : base(property, oldValue, newValue) {
            PropertyChanged = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}

/*
 * Carries the handle whose reference changed together with its old and new asset; the generic form
 * adds typed copies of the same three values.
 */
using CaldaTra.Engine.Serialization;
using System;

namespace CaldaTra.Engine.Referencing
{
    public class ReferenceChangedEventArgs : EventArgs
    {
        public ObjectHandle BaseObjectHandleChanged { get; set; }
        public ISerializableReferenceAsset BaseOldValue { get; set; }
        public ISerializableReferenceAsset BaseNewValue { get; set; }

        public ReferenceChangedEventArgs(ObjectHandle objectHandle, ISerializableReferenceAsset oldValue, ISerializableReferenceAsset newValue)
        {
            BaseObjectHandleChanged = objectHandle;
            BaseOldValue = oldValue;
            BaseNewValue = newValue;
        }
    }

    public class ReferenceChangedEventArgs<T> : ReferenceChangedEventArgs where T : ISerializableReferenceAsset
    {
        public ObjectHandle<T> ObjectHandleChanged { get; set; }
        public T OldValue { get; set; }
        public T NewValue { get; set; }

        /// <summary>
        /// The same values go to the base properties, so untyped listeners of BaseReferenceChanged
        /// see the same handle and assets. The two sets are separate properties, so setting one
        /// does not update the other.
        /// </summary>
        public ReferenceChangedEventArgs(ObjectHandle<T> objectHandle, T oldValue, T newValue) : base(objectHandle, oldValue, newValue)
        {
            ObjectHandleChanged = objectHandle;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}

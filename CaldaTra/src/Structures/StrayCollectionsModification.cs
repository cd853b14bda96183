/*
 * Lists the kinds of collection change, from Inserted (0) to RemovedMultiple (5), and declares an
 * event for collections that report changes.
 */
using CaldaTra.Engine.Physics;
using System;

namespace CaldaTra.Structures
{
    public enum CollectionModificationType
    {
        Inserted,
        Removed,
        Cleared,
        Replaced,
        AddRange,
        RemovedMultiple
    }

    public interface INotifyingCollection
    {
        event EventHandler<CollectionModifiedEventArgs> OnCollectionModified;
    }
}

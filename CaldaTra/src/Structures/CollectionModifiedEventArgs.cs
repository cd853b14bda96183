using System;

namespace CaldaTra.Structures
{
    /// <summary>
    /// Says how a notifying collection changed; Index is where the change starts, or -1 when the
    /// change does not have a single position (Cleared, AddRange).
    /// </summary>
    public class CollectionModifiedEventArgs : EventArgs
    {
        public CollectionModificationType ModificationType { get; private set; }
        public int Index { get; private set; }

        public CollectionModifiedEventArgs(CollectionModificationType modificationType, int index)
        {
            ModificationType = modificationType;
            Index = index;
        }
    }
}

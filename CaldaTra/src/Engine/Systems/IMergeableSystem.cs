namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// A system that can be merged against another system of the same general kind.
    /// </summary>
    /// <typeparam name="T">Type of system that should be able to merge another similar system</typeparam>
    public interface IMergeableSystem<T>
    {
        /// <summary>
        /// Merges the other system into this one.
        /// </summary>
        void Merge(T mergeWith);
    }
}

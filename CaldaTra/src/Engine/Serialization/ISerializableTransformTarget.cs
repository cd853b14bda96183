namespace CaldaTra.Engine.Serialization
{
    /// <summary>
    /// The serializable form of an object, able to rebuild the runtime object.
    /// </summary>
    public interface ISerializableTransformTarget
    {
        /// <summary>
        /// Copies all values required for serialization of the source transformation target
        /// into this target object. Should not really do much more transformation work in general.
        /// </summary>
        /// <param name="source">Source to copy from, should copy all required data into the current object.</param>
        public void PopulateWithSource(object source, StraySerializationContext serializationContext);


        /// <summary>
        /// Deserializes this target class into the actual required object that can be used during a game.
        /// May require references to other in-memory objects be reconstructed in order to do this, use
        /// context values if anything is required.
        ///
        /// Should also handle any transformations from a disk-serializable object into a memory-mapped
        /// runtime object.
        /// </summary>
        public object ReconstructSource(StraySerializationContext serializationContext);
    }

    /// <summary>
    /// Typed form of the target, to avoid casting the source object.
    /// </summary>
    public interface ISerializableTransformTarget<T> : ISerializableTransformTarget
    {
        /// <summary>
        /// Typed version of PopulateWithSource.
        /// </summary>
        public void PopulateWithSourceTyped(T source, StraySerializationContext serializationContext);
        /// <summary>
        /// Typed version of ReconstructSource.
        /// </summary>
        public T ReconstructSourceTyped(StraySerializationContext serializationContext);
    }
}

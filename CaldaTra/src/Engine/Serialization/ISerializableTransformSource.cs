namespace CaldaTra.Engine.Serialization
{
    /// <summary>
    /// The source of a transformation that can be partially serialized. Involves creating an object inside
    /// the serializable to put the "portable components" of this object.
    ///
    /// For things that require references to in-memory unique items (like an open file handle), it will
    /// likely require replacing it by referring to a unique ID to re-map to when the object is deserialized.
    /// </summary>
    public interface ISerializableTransformSource
    {
        /// <summary>
        /// Produces the serializable counterpart of this object.
        /// </summary>
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext);
    }

    /// <summary>
    /// Typed form of the transform, where T is the target type.
    /// </summary>
    public interface ISerializableTransformSource<T> : ISerializableTransformSource where T : ISerializableTransformTarget
    {
        public T TransformToSerializableTyped(StraySerializationContext serializationContext);
    }
}

namespace CaldaTra.Engine.Serialization
{
    /// <summary>
    /// For a given object, perform a set of surrogate transformations to make the object
    /// serializable and then (later) perform a reverse transformation to turn it back into
    /// a normal object.
    /// </summary>
    public interface ISurrogateTransformer
    {
        /// <summary>
        /// Transforms an object before serialization.
        /// </summary>
        public object DoSerializationTransforms(object toTransform);
        /// <summary>
        /// Reverses DoSerializationTransforms after deserialization.
        /// </summary>
        public object DoDeserializationTransforms(object toTransform);
    }
}

/*
 * Converts an XNA Point to and from a protobuf-serializable pair of integers by copying X and Y
 * both ways; the object-typed methods cast or box and hand off to the typed ones.
 */
using CaldaTra.Engine.Referencing;
using Microsoft.Xna.Framework.Graphics;
using ProtoBuf;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SerializablePoint : ISerializableTransformTarget<Point>
    {
        /// <summary>
        /// The field numbers 1 and 2 identify X and Y in saved data, so renumbering them breaks
        /// reading data already written.
        /// </summary>
        [ProtoMember(1)] public int X { get; set; }
        [ProtoMember(2)] public int Y { get; set; }

        /// <summary>
        /// Leaves both coordinates at zero until they are set.
        /// </summary>
        public SerializablePoint()
        {
        }

        public SerializablePoint(Point point, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(point, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            // Unboxing means a source that is not a Point, including null, throws.
            PopulateWithSourceTyped((Point)source, serializationContext);
        }

        public void PopulateWithSourceTyped(Point source, StraySerializationContext serializationContext)
        {
            this.X = source.X;
            this.Y = source.Y;
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        /// <summary>
        /// Reconstruction needs no context, since a point holds only two integers.
        /// </summary>
        public Point ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new Point(this.X, this.Y);
        }
    }
}

/*
 * Defines protobuf-net contract classes that mirror engine and XNA values (a Type, vertex elements
 * and declarations, vectors, a quaternion, a color, a rectangle, a matrix) plus an entity
 * reference as plain numbered members. Most classes implement ISerializableTransformTarget<T>: the
 * value constructor or PopulateWithSourceTyped copies fields out of a live value, and
 * ReconstructSourceTyped builds a new value from the stored fields. The untyped PopulateWithSource
 * and ReconstructSource cast and forward to the typed pair. The serialization context is passed
 * through these calls but none of these classes read it. The vertex classes instead convert
 * through ToVertexElement and ToVertexDeclaration, and the ProtoMember numbers are the stored
 * format.
 */
using ProtoBuf;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Structures;
using Microsoft.Xna.Framework.Content;
using System.Text.RegularExpressions;


namespace CaldaTra.Engine.Serialization
{
    #region XNATypes
    /// <summary>
    /// Stores a type by its assembly-qualified name, so renaming or moving the type breaks old
    /// data.
    /// </summary>
    [ProtoContract]
    public class SerializableType : ISerializableTransformTarget<Type>
    {
        /// <summary>
        /// Holds the string from Type.AssemblyQualifiedName, which names the assembly as well as
        /// the namespace and type; it stays null on an instance made by the parameterless
        /// constructor until it is populated or read.
        /// </summary>
        [ProtoMember(1)]
        public string FullAssemblyTypeName { get; set; }

        /// <summary>
        /// Used by the deserializer, which creates the object first and then fills
        /// FullAssemblyTypeName from the stream.
        /// </summary>
        public SerializableType() { }

        /// <summary>
        /// Forwards to PopulateWithSourceTyped; the context reaches it but is not used.
        /// </summary>
        public SerializableType(Type toSerialize, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(toSerialize, serializationContext);
        }

        private static readonly Regex regex = new Regex(@"System\.Private\.CoreLib(, Version=[\d\.]+)?(, Culture=[\w-]+)(, PublicKeyToken=[\w\d]+)?");

        private static string[] allPlatforms = ["Windows", "Android"];

        /// <summary>
        /// AssemblyQualifiedName is null for a generic type parameter, so such a source leaves the
        /// name null and ReconstructSourceTyped later fails on it.
        /// </summary>
        public void PopulateWithSourceTyped(Type source, StraySerializationContext serializationContext)
        {
            FullAssemblyTypeName = source.AssemblyQualifiedName;
        }

        /// <summary>
        /// Resolution runs in a fixed order: the runtime lookup, then the RuntimeType special case,
        /// then the engine's file accessor, so a name the runtime can already load never reaches
        /// the accessor.
        /// </summary>
        public Type ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            string typeString = FullAssemblyTypeName;

            // This Type.GetType overload returns null instead of throwing when the type cannot be
            // found, which is what lets the fallbacks below run; a null name still throws here.
            Type convertedToType = Type.GetType(typeString);

            if(convertedToType != null)
            {
                return convertedToType;
            }

            //Odd edge case.
            if(typeString.StartsWith("System.RuntimeType", StringComparison.InvariantCulture))
            {
                // The type of typeof(int) is the runtime's internal type-object class, so this
                // rebuilds a stored System.RuntimeType without naming that non-public type.
                return typeof(int).GetType();
            }

            // Any name the runtime cannot resolve is looked up through the engine's file accessor;
            // that may also give null.
            return EngineInstance.FileAccessor.GetTypeFromAssembly(typeString);
        }

        /// <summary>
        /// The cast throws InvalidCastException when source is not a Type; a null source passes the
        /// cast and fails when AssemblyQualifiedName is read.
        /// </summary>
        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Type)source, serializationContext);
        }

        /// <summary>
        /// Returns the resolved Type as object, which can be null when neither the runtime nor the
        /// file accessor finds the name.
        /// </summary>
        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Flat copy of a VertexElement's four parts; it is rebuilt through ToVertexElement rather than
    /// through the transform-target interface.
    /// </summary>
    [ProtoContract]
    public class SerializableVertexElement
    {
        [ProtoMember(1)]
        public int Offset { get; set; }

        [ProtoMember(2)]
        public int UsageIndex { get; set; }

        /// <summary>
        /// The enum is written by its numeric value, so the numbers behind VertexElementFormat
        /// decide what is read back.
        /// </summary>
        [ProtoMember(3)]
        public VertexElementFormat VertexElementFormat { get; set; }

        [ProtoMember(4)]
        public VertexElementUsage VertexElementUsage { get; set; }

        public SerializableVertexElement() { }

        public SerializableVertexElement(VertexElement Element)
        {
            Offset = Element.Offset;
            UsageIndex = Element.UsageIndex;
            VertexElementFormat = Element.VertexElementFormat;
            VertexElementUsage = Element.VertexElementUsage;
        }

        public VertexElement ToVertexElement()
        {
            // The VertexElement constructor takes offset, format, usage and usage index, an order
            // that differs from the member numbers above.
            return new VertexElement(Offset, VertexElementFormat, VertexElementUsage, UsageIndex);
        }
    }

    /// <summary>
    /// Stores a vertex declaration as its stride plus one SerializableVertexElement per element, in
    /// the declaration's order.
    /// </summary>
    [ProtoContract]
    public class SerializableVertexDeclaration
    {
        [ProtoMember(1)]
        public int VertexStride { get; set; }

        [ProtoMember(2)]
        public SerializableVertexElement[] VertexElements { get; set; }

        public SerializableVertexDeclaration() { }

        /// <summary>
        /// Keeps the given array itself, so later changes to that array also change what this
        /// object writes.
        /// </summary>
        public SerializableVertexDeclaration(int VertexStride, SerializableVertexElement[] VertexElements)
        {
            this.VertexStride = VertexStride;
            this.VertexElements = VertexElements;
        }

        /// <summary>
        /// Converts each raw element in order; a null array throws on Length.
        /// </summary>
        public SerializableVertexDeclaration(int VertexStride, VertexElement[] VertexElements)
        {
            this.VertexStride = VertexStride;
            this.VertexElements = new SerializableVertexElement[VertexElements.Length];
            for (int i = 0; i < VertexElements.Length; i++)
            {
                this.VertexElements[i] = new SerializableVertexElement(VertexElements[i]);
            }
        }

        /// <summary>
        /// Takes the stride from the declaration as it is; it is not recomputed from the elements.
        /// </summary>
        public SerializableVertexDeclaration(VertexDeclaration VertexDeclaration)
        {
            this.VertexStride = VertexDeclaration.VertexStride;
            VertexElement[] declarationElements = VertexDeclaration.GetVertexElements();
            this.VertexElements = new SerializableVertexElement[declarationElements.Length];
            for (int i = 0; i < declarationElements.Length; i++)
            {
                this.VertexElements[i] = new SerializableVertexElement(declarationElements[i]);
            }
        }

        /// <summary>
        /// Throws if VertexElements is null, for example when a declaration with no elements was
        /// read back.
        /// </summary>
        public VertexDeclaration ToVertexDeclaration()
        {
            VertexElement[] newElements = new VertexElement[VertexElements.Length];
            for (int i = 0; i < VertexElements.Length; i++)
            {
                newElements[i] = VertexElements[i].ToVertexElement();
            }
            // Passes the stored stride explicitly, so the rebuilt declaration keeps it even if it
            // differs from the sum of the element sizes.
            return new VertexDeclaration(VertexStride, newElements);
        }

    }

    /// <summary>
    /// Two floats, X as member 1 and Y as member 2.
    /// </summary>
    [ProtoContract]
    public class SerializableVector2 : ISerializableTransformTarget<Vector2>
    {
        [ProtoMember(1)]
        public float X { get; set; }
        
        [ProtoMember(2)]
        public float Y { get; set; }

        /// <summary>
        /// Sets both components to zero, the same values a missing field leaves on read.
        /// </summary>
        public SerializableVector2()
        {
            X = 0;
            Y = 0;
        }

        public SerializableVector2(Vector2 Vector, StraySerializationContext serializationContext)
        {
            // The context is forwarded but unused, as in every value constructor here.
            PopulateWithSourceTyped(Vector, serializationContext);
        }

        public void PopulateWithSourceTyped(Vector2 source, StraySerializationContext serializationContext)
        {
            X = source.X;
            Y = source.Y;
        }

        public Vector2 ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new Vector2(X, Y);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Vector2)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Three floats, copied one for one in both directions.
    /// </summary>
    [ProtoContract]
    public class SerializableVector3 : ISerializableTransformTarget<Vector3>
    {
        [ProtoMember(1)]
        public float X { get; set; }

        [ProtoMember(2)]
        public float Y { get; set; }

        [ProtoMember(3)]
        public float Z { get; set; }

        public SerializableVector3() { }

        public SerializableVector3(Vector3 Vector, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(Vector, serializationContext);
        }

        public void PopulateWithSourceTyped(Vector3 source, StraySerializationContext serializationContext)
        {
            X = source.X;
            Y = source.Y;
            Z = source.Z;
        }

        public Vector3 ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new Vector3(X, Y, Z);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Vector3)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Four floats in X, Y, Z, W order, unlike the quaternion below, which numbers W first.
    /// </summary>
    [ProtoContract]
    public class SerializableVector4 : ISerializableTransformTarget<Vector4>
    {
        [ProtoMember(1)]
        public float X { get; set; }

        [ProtoMember(2)]
        public float Y { get; set; }

        [ProtoMember(3)]
        public float Z { get; set; }

        [ProtoMember(4)]
        public float W { get; set; }

        public SerializableVector4() { }

        public SerializableVector4(Vector4 Vector, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(Vector, serializationContext);
        }

        public void PopulateWithSourceTyped(Vector4 source, StraySerializationContext serializationContext)
        {
            X = source.X;
            Y = source.Y;
            Z = source.Z;
            W = source.W;
        }

        public Vector4 ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new Vector4(X, Y, Z, W);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Vector4)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    [ProtoContract]
    public class SerializableQuaternion : ISerializableTransformTarget<Quaternion>
    {
        /// <summary>
        /// Field numbers are in W, X, Y, Z order, but the constructor takes X, Y, Z, W; changing
        /// either order breaks stored data.
        /// </summary>
        [ProtoMember(1)]
        public float W { get; set; }

        [ProtoMember(2)]
        public float X { get; set; }

        [ProtoMember(3)]
        public float Y { get; set; }

        [ProtoMember(4)]
        public float Z { get; set; }

        public SerializableQuaternion() { }

        public SerializableQuaternion(Quaternion Quat, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(Quat, serializationContext);
        }

        /// <summary>
        /// Copies the four components straight across; no normalization happens in either
        /// direction.
        /// </summary>
        public void PopulateWithSourceTyped(Quaternion source, StraySerializationContext serializationContext)
        {
            W = source.W;
            X = source.X;
            Y = source.Y;
            Z = source.Z;
        }

        public Quaternion ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new Quaternion(X, Y, Z, W);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Quaternion)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Stores each channel as one byte, four bytes in total.
    /// </summary>
    [ProtoContract]
    public class SerializableColor : ISerializableTransformTarget<Color>
    {
        [ProtoMember(1)]
        public byte R { get; set; }

        [ProtoMember(2)]
        public byte G { get; set; }

        [ProtoMember(3)]
        public byte B { get; set; }

        [ProtoMember(4)]
        public byte A { get; set; }

        public SerializableColor() { }

        public SerializableColor(Color color, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(color, serializationContext);
        }

        /// <summary>
        /// The color's channels are bytes already, so they are copied with no scaling; the division
        /// by 255 happens only on reconstruction.
        /// </summary>
        public void PopulateWithSourceTyped(Color source, StraySerializationContext serializationContext)
        {
            R = source.R;
            G = source.G;
            B = source.B;
            A = source.A;
        }

        public Color ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            // Colors are stored as bytes 0 to 255 and rebuilt through the float constructor.
            // Example: R = 51 becomes 0.2f, which converts back to 51.
            return new Color(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Color)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Uses public fields rather than properties; protobuf-net serializes both the same way, so the
    /// member numbers are all that matter.
    /// </summary>
    [ProtoContract]
    public class SerializableRectangle : ISerializableTransformTarget<Rectangle>
    {
        [ProtoMember(1)]
        public int X;
        
        [ProtoMember(2)]
        public int Y;
        
        [ProtoMember(3)]
        public int Width;
        
        [ProtoMember(4)]
        public int Height;

        public SerializableRectangle() { }

        public SerializableRectangle(Rectangle rect, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(rect, serializationContext);
        }

        public void PopulateWithSourceTyped(Rectangle source, StraySerializationContext serializationContext)
        {
            X = source.X;
            Y = source.Y;
            Width = source.Width;
            Height = source.Height;
        }

        public Rectangle ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            // Width and Height are restored as stored, including zero or negative values.
            return new Rectangle(X, Y, Width, Height);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Rectangle)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    [ProtoContract]
    public class SerializableSRandom
    {
        /// <summary>
        /// This property has no ProtoMember, so it is never written, and neither constructor sets
        /// it.
        /// </summary>
        public byte[] Random { get; set; }

        public SerializableSRandom()
        {

        }

        public SerializableSRandom(SRandom Random)
        {

        }
    }

    /// <summary>
    /// Stores a matrix as a flat float array instead of sixteen named members.
    /// </summary>
    [ProtoContract]
    public class SerializableMatrix : ISerializableTransformTarget<Matrix>
    {
        [ProtoMember(1)]
        public float[] MatrixValues { get; set; }

        public SerializableMatrix() { }

        public SerializableMatrix(Matrix m, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(m, serializationContext);
        }

        public void PopulateWithSourceTyped(Matrix source, StraySerializationContext serializationContext)
        {
            // Stores all 16 elements in row-major order to match the Matrix constructor below;
            // reading back needs exactly 16 values, or it throws an index error.
            MatrixValues = Matrix.ToFloatArray(source);
        }

        public Matrix ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            // MatrixValues[0] is M11 and MatrixValues[15] is M44; MatrixValues[12] to [14] land in
            // M41 to M43, the Translation row.
            return new Matrix(
                MatrixValues[0],
                MatrixValues[1],
                MatrixValues[2],
                MatrixValues[3],
                MatrixValues[4],
                MatrixValues[5],
                MatrixValues[6],
                MatrixValues[7],
                MatrixValues[8],
                MatrixValues[9],
                MatrixValues[10],
                MatrixValues[11],
                MatrixValues[12],
                MatrixValues[13],
                MatrixValues[14],
                MatrixValues[15]);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            // The cast unboxes, so a source that is not a Matrix throws InvalidCastException.
            PopulateWithSourceTyped((Matrix)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Refers to an entity by its id only; resolving the id to an entity is left to whoever reads
    /// this object.
    /// </summary>
    [ProtoContract]
    public class SerializableEntityReference
    {
        /// <summary>
        /// With DefaultValue -1 and the constructor setting -1, an id of -1 can be left out on
        /// write and still comes back as -1, while an id of 0 is a real value and is written.
        /// </summary>
        [ProtoMember(1)]
        [System.ComponentModel.DefaultValue(-1L)]
        public long EntityId { get; set; }

        public SerializableEntityReference()
        {
            // -1 marks a reference with no entity and is also the value when the field is missing
            // on read.
            EntityId = -1;
        }

        /// <summary>
        /// Accepts any id; passing -1 gives the same empty reference as the parameterless
        /// constructor.
        /// </summary>
        public SerializableEntityReference(long EntityId)
        {
            this.EntityId = EntityId;
        }
    }
    #endregion
}

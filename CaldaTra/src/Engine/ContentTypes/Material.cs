namespace CaldaTra.Engine.ContentTypes;

using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;

/// <summary>
/// Controls how an <see cref="Engine.ContentTypes.Mesh"/> is rendered.
/// Materials contain mostly material properties.
/// </summary>
/// <remarks>
/// Materials control rendering properties that simply change how a <see cref="Mesh"/> is drawn and do not contain any model data.
/// This means that <see cref="Mesh"/>es don't have to know anything about how they're being drawn and you can change a
/// piece of geometry for a <see cref="Graphics.Entity"/> without having to redo shader variable settings that are specific to
/// the mesh you're removing or adding.  Each <see cref="Mesh"/> part can have a different <see cref="Material"/> so you can vary
/// rendering properties on a per-part basis or swap out the geometry of a <see cref="Graphics.Entity"/> without having to worry
/// about shader settings.  Similarly, you can swap out the shader without worrying about what geometry the <see cref="Graphics.Entity"/>
/// is currently using.
/// </remarks>
public partial class Material : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateMaterial>
{
    public ObjectHandle<Shader> ShaderToUse { get; private set; }

    /// <summary>
    /// Specifies whether or not the Material's has transparency and how it should be factored in to rendering.
    /// </summary>
    public DrawCommandBase.BlendState Transparency { get; set; }

    /// <summary>
    /// Handle to the underlying, mutable property block that defines this material.
    /// </summary>
    public ObjectHandle<MaterialPropertyBlock> PropertyBlock
    {
        get => _propertyBlock;
    }
    ObjectHandle<MaterialPropertyBlock> _propertyBlock;

    /// <inheritdoc />
    public ulong SerializedAssetId { get; set; }

    /// <inheritdoc />
    public ISystemProvider OriginSystemProvider
    {
        get => systemProvider;
    }
    ISystemProvider systemProvider;


    /// <summary>
    /// Only this constructor and the handle-based one set Transparency to Opaque; the list
    /// constructor leaves the default enum value.
    /// </summary>
    public Material(ObjectHandle<Shader> shaderToUse, ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;

        ShaderToUse = shaderToUse;
        // Each material gets its own new property block, so properties are not shared.
        this._propertyBlock = new ObjectHandle<MaterialPropertyBlock>(new MaterialPropertyBlock(systemProvider));
        Transparency = DrawCommandBase.BlendState.Opaque;
    }

    public Material(ObjectHandle<Shader> shaderToUse, List<MaterialProperty> MaterialVariableList, ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;

        ShaderToUse = shaderToUse;
        this._propertyBlock = new ObjectHandle<MaterialPropertyBlock>(new MaterialPropertyBlock(systemProvider));
        for (int i = 0; i < MaterialVariableList.Count; i++)
        {
            // Properties are added in list order; duplicate keys depend on AddMaterialProperty.
            _propertyBlock.Ref.AddMaterialProperty(MaterialVariableList[i]);
        }
    }

    /// <summary>
    /// Shares the given block, so edits through either material affect both; systemProvider stays
    /// null, so OriginSystemProvider returns null.
    /// </summary>
    public Material(ObjectHandle<Shader> shaderToUse, ObjectHandle<MaterialPropertyBlock> materialPropertyBlock)
    {
        ShaderToUse = shaderToUse;
        _propertyBlock = materialPropertyBlock;
        Transparency = DrawCommandBase.BlendState.Opaque;
    }

    /// <inheritdoc />
    public SurrogateMaterial TransformToSerializableTyped(StraySerializationContext serializationContext)
    {
        return new SurrogateMaterial(this, serializationContext);
    }

    /// <inheritdoc />
    public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
    {
        return TransformToSerializableTyped(serializationContext);
    }

    /// <summary>
    /// The shader and the property block may be shared with other materials, so they stay loaded.
    /// </summary>
    public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
    {
    }

    public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
    {
        if (ShaderToUse != null)
            allHandlesOwned.Add(ShaderToUse);
        if (_propertyBlock != null)
            allHandlesOwned.Add(_propertyBlock);
    }

    /// <summary>
    /// The handles are disposed by the asset cache; nothing else is held.
    /// </summary>
    public void HandleAssetUnloaded()
    {
    }
}
/// <summary>
/// <see cref="MaterialProperty"/> contains a single variable that exists in a shader.
/// </summary>
/// <remarks>
/// MaterialProperties contain just enough information to set a variable inside a <see cref="Shader"/>.
/// They are placed in a <see cref="Material"/> and the MaterialVariables are managed so they can be easily settable from an API
/// level.
/// </remarks>
[ProtoBuf.ProtoContract]
[ProtoBuf.ProtoInclude(10, typeof(MaterialPropertyBool))]
[ProtoBuf.ProtoInclude(11, typeof(MaterialPropertyFloat))]
[ProtoBuf.ProtoInclude(12, typeof(MaterialPropertyFloatArray))]
[ProtoBuf.ProtoInclude(13, typeof(MaterialPropertyInt))]
[ProtoBuf.ProtoInclude(14, typeof(MaterialPropertyMatrix))]
[ProtoBuf.ProtoInclude(17, typeof(MaterialPropertyVector3))]
[ProtoBuf.ProtoInclude(18, typeof(MaterialPropertyVector4))]
public abstract class MaterialProperty : ILoadable
{
    /// <summary>
    /// Key is the shader parameter name passed to Shader.SetValue.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    public string Key { get; set; }

    /// <inheritdoc />
    public bool HasLoaded { get; protected set; }

    /// <summary>
    /// Untyped access; the setter in each subtype casts, so a wrong boxed type throws
    /// InvalidCastException.
    /// </summary>
    public abstract object BaseValue { get; set; }

    public event EventHandler ObjectLoaded;
    public event EventHandler ObjectUnloaded;

    public MaterialProperty()
    {

    }

    public MaterialProperty(string Key)
    {
        this.Key = Key;
    }

    /// <summary>
    /// Events fire on every call, even if already loaded.
    /// </summary>
    public virtual void Load(ISystemProvider systemProvider)
    {
        HasLoaded = true;

        if (ObjectLoaded != null)
            ObjectLoaded(this, new EventArgs());
    }

    public virtual void Unload(ISystemProvider systemProvider)
    {
        HasLoaded = false;

        if (ObjectUnloaded != null)
            ObjectUnloaded(this, new EventArgs());
    }

    public abstract void ApplyValueToShader(Shader shader);
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyBool : MaterialProperty
{
    private bool _value;
    [ProtoBuf.ProtoMember(1)]
    public bool Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (bool)value;
    }

    public MaterialPropertyBool()
        : base()
    {

    }

    public MaterialPropertyBool(string Key, bool Value)
        : base(Key)
    {
        this._value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyFloat : MaterialProperty
{
    private float _value;
    [ProtoBuf.ProtoMember(1)]
    public float Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (float)value;
    }

    public MaterialPropertyFloat()
        : base()
    {

    }

    public MaterialPropertyFloat(string Key, float Value)
        : base(Key)
    {
        this._value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyFloatArray : MaterialProperty
{
    private float[] _value;
    [ProtoBuf.ProtoMember(1)]
    public float[] Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (float[])value;
    }

    public MaterialPropertyFloatArray()
        : base()
    {

    }

    public MaterialPropertyFloatArray(string Key, float[] Value)
        : base(Key)
    {
        this._value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyInt : MaterialProperty
{
    private int _value;
    [ProtoBuf.ProtoMember(1)]
    public int Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (int)value;
    }

    public MaterialPropertyInt()
        : base()
    {

    }

    public MaterialPropertyInt(string Key, int Value)
        : base(Key)
    {
        this._value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyMatrix : MaterialProperty
{
    private Matrix _value;
    /// <summary>
    /// No ProtoMember here, so the matrix value is not serialized; only Key survives a round trip.
    /// </summary>
    public Matrix Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (Matrix)value;
    }

    public MaterialPropertyMatrix()
        : base()
    {

    }

    public MaterialPropertyMatrix(string Key, Matrix Value)
        : base(Key)
    {
        this.Value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyVector3 : MaterialProperty
{
    private Vector3 _value;
    /// <summary>
    /// Value is not serialized; only Serialized carries tag 1, and nothing here keeps the two in
    /// sync.
    /// </summary>
    public Vector3 Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (Vector3)value;
    }

    [ProtoBuf.ProtoMember(1)]
    public SerializableVector3 Serialized { get; set; }

    public MaterialPropertyVector3()
        : base()
    {

    }

    public MaterialPropertyVector3(string Key, Vector3 Value)
        : base(Key)
    {
        this.Value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

[ProtoBuf.ProtoContract]
public class MaterialPropertyVector4 : MaterialProperty
{
    private Vector4 _value;
    /// <summary>
    /// Like the Vector3 case, Serialized is separate from Value and is not updated when Value
    /// changes.
    /// </summary>
    public Vector4 Value
    {
        get => _value;
        set => _value = value;
    }

    public override object BaseValue
    {
        get => _value;
        set => _value = (Vector4)value;
    }

    [ProtoBuf.ProtoMember(1)]
    public SerializableVector4 Serialized { get; set; }

    public MaterialPropertyVector4()
        : base()
    {

    }

    public MaterialPropertyVector4(string Key, Vector4 Value)
        : base(Key)
    {
        this.Value = Value;
    }

    public override void ApplyValueToShader(Shader shader)
    {
        shader.SetValue(Key, Value);
    }
}

namespace CaldaTra.Engine.ContentTypes;

using System;

/// <summary>
/// Simple container for asset names and their types (that are legal to be in this pool)
/// </summary>
[ProtoBuf.ProtoContract]
public class AssetDefinition
{

    /// <summary>
    /// Human name of this asset.
    /// </summary>
    [ProtoBuf.ProtoMember(1)]
    public string AssetName
    {
        get;
        set;
    }

    /// <summary>
    /// System type of this asset.
    /// </summary>
    [ProtoBuf.ProtoMember(2)]
    public Type AssetType
    {
        get;
        set;
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public AssetDefinition()
    {

    }

    /// <summary>
    /// Recordkeeping constructor.
    /// </summary>
    public AssetDefinition(string AssetName, Type AssetType)
    {
        // Parameter names shadow the properties, so the this qualifier is required.
        this.AssetName = AssetName;
        this.AssetType = AssetType;
    }
}

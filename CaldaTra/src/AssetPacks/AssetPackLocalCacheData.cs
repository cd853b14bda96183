/*
 * Records one pack's local state (its ids, whether it is owned and on disk, and its download path)
 * as protobuf fields 1 to 5.
 */
using System;
using ProtoBuf;

namespace CaldaTra.AssetPacks;

[ProtoContract]
public class AssetPackLocalCacheData
{
    [ProtoMember(1)]
    public Guid AssetPackId { get; set; }

    [ProtoMember(2)]
    public Guid AssetPackSourceId { get; set; }

    [ProtoMember(3)]
    public bool IsOwned { get; set; }

    [ProtoMember(4)]
    public bool IsLocal { get; set; }

    [ProtoMember(5)]
    public string PathToLocalDownload { get; set; }

    /// <summary>
    /// Has no ProtoMember attribute, so protobuf serialization neither writes nor reads it.
    /// </summary>
    public AssetPackMetadata SourceMetadata { get; set; }

}

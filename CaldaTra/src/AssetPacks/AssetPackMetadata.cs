/*
 * Describes one asset pack, with its source and pack ids, tags, localization keys, preview and
 * download paths, version and size on disk, for both JSON and protobuf. The protobuf field numbers
 * 1 to 9 fix the wire layout, so existing numbers must keep their meaning.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace CaldaTra.AssetPacks;

[JsonObject]
[ProtoContract]
public class AssetPackMetadata
{
    [JsonProperty]
    [ProtoMember(1)]
    public Guid SourceId { get; set; }

    [JsonProperty]
    [ProtoMember(2)]
    public Guid AssetPackId { get; set; }

    /// <summary>
    /// Maps each tag key to a list of values. No default is assigned, so it stays null until it is
    /// set or deserialized.
    /// </summary>
    [JsonProperty]
    [ProtoMember(3)]
    public Dictionary<string, List<string>> Tags { get; set; }

    [JsonProperty]
    [ProtoMember(4)]
    public string FriendlyNameKey { get; set; }

    [JsonProperty]
    [ProtoMember(5)] 
    public string DescriptionKey { get; set; }

    [JsonProperty]
    [ProtoMember(6)] 
    public string PathToPreview { get; set; }

    [JsonProperty]
    [ProtoMember(7)]
    public string PathToAssetDownload { get; set; }

    [JsonProperty]
    [ProtoMember(8)]
    public uint Version { get; set; }

    [JsonProperty]
    [ProtoMember(9)]
    public ulong SizeOnDisk { get; set; }
}

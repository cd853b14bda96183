/*
 * Holds the catalog of asset packs with a version number, serializable as both JSON and protobuf,
 * and answers whether a pack id is listed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace CaldaTra.AssetPacks;

[JsonObject]
[ProtoContract]
public class AssetPackCatalogMetadata
{
    [JsonProperty]
    [ProtoMember(1)]
    public uint Version { get; set; }

    [JsonProperty]
    [ProtoMember(2)]
    public List<AssetPackMetadata> AllAssetPacks { get; set; }

    public AssetPackCatalogMetadata()
    {
        this.AllAssetPacks = new List<AssetPackMetadata>();
    }

    /// <summary>
    /// Scans the list in order and returns true at the first entry whose AssetPackId equals id. An
    /// empty list gives false.
    /// </summary>
    public bool ContainsWithId(Guid id)
    {
        for (var i = 0; i < this.AllAssetPacks.Count; i++)
        {
            var item = this.AllAssetPacks[i];

            if (item.AssetPackId.Equals(id))
            {
                return true;
            }
        }
        
        return false;
    }
}

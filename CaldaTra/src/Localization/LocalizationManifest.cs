/*
 * A serializable bundle of localized strings, holding a manifest name, language code, version and
 * key-to-text map, with matching JSON properties and protobuf fields 1 to 4.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace CaldaTra.Localization
{
    [JsonObject]
    [ProtoContract()]
    public class LocalizationManifest
    {
        [JsonProperty, ProtoMember(1)] public string ManifestName { get; set; }

        [JsonProperty, ProtoMember(2)] public string LanguageCode { get; set; }

        [JsonProperty, ProtoMember(3)] public uint Version { get; set; }

        [JsonProperty, ProtoMember(4)] public Dictionary<string, string> Values { get; set; }
    }
}

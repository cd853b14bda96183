// Stand-in for Contentful.Core's ContentfulClient (the delivery API client), written from the
// project's callers (OpeningScreenModel, CommunityModel). There is no CMS server here: the
// entries are JSON files in the folder named by the CONTENTFUL_STANDIN_DIR environment
// variable. Without that folder the client behaves as a client whose server cannot be reached.
using System.Net.Http;
using Contentful.Core.Models;
using Contentful.Core.Search;
using Newtonsoft.Json.Linq;

namespace Contentful.Core
{
    /// <summary>
    /// Reads entries from the folder named by CONTENTFUL_STANDIN_DIR. Each entry is one file,
    /// "&lt;entry id&gt;.json", shaped as the delivery API returns an entry:
    /// { "sys": { "id": "...", "contentType": { "sys": { "id": "communityPost" } } }, "fields": { ... } }
    /// ("contentType" may also be the plain content type id). A field may link another entry with
    /// { "sys": { "type": "Link", "linkType": "Entry", "id": "..." } }; GetEntries resolves such
    /// links as deep as the query's Include level.
    /// </summary>
    public class ContentfulClient
    {
        public const string FolderSettingName = "CONTENTFUL_STANDIN_DIR";

        HttpClient httpClient;
        string deliveryApiKey;
        string previewApiKey;
        string spaceId;
        bool usePreviewApi;

        public ContentfulClient(HttpClient httpClient, string deliveryApiKey, string previewApiKey, string spaceId, bool usePreviewApi = false)
        {
            // The keys and space only name the space on a real server; the folder stands for it.
            this.httpClient = httpClient;
            this.deliveryApiKey = deliveryApiKey;
            this.previewApiKey = previewApiKey;
            this.spaceId = spaceId;
            this.usePreviewApi = usePreviewApi;
        }

        /// <summary>
        /// The fields of one entry as T. An entry that cannot be fetched, because the folder (the
        /// server) is not there or the entry does not exist, comes back as null; the caller tests
        /// for that and takes its LoadFailed path.
        /// </summary>
        public async Task<T> GetEntry<T>(string entryId)
        {
            string folder = ReachableFolder();
            if (folder == null)
            {
                return default(T);
            }

            string path = Path.Combine(folder, entryId + ".json");
            if (File.Exists(path) == false)
            {
                return default(T);
            }

            JObject entry = JObject.Parse(await File.ReadAllTextAsync(path));
            JToken fields = entry["fields"];
            if (fields == null)
            {
                return default(T);
            }

            return fields.ToObject<T>();
        }

        /// <summary>
        /// The fields of every entry of the query's content type, ordered by entry id. Throws
        /// HttpRequestException, as an unreachable server does, when the folder is not there.
        /// </summary>
        public async Task<ContentfulCollection<T>> GetEntries<T>(QueryBuilder<T> queryBuilder)
        {
            string folder = ReachableFolder();
            if (folder == null)
            {
                throw new HttpRequestException("Contentful could not be reached: no entry folder is set in " + FolderSettingName);
            }

            var entriesById = new Dictionary<string, JObject>();
            foreach (string path in Directory.GetFiles(folder, "*.json").OrderBy(a => a, StringComparer.Ordinal))
            {
                entriesById[Path.GetFileNameWithoutExtension(path)] = JObject.Parse(await File.ReadAllTextAsync(path));
            }

            var items = new List<T>();
            foreach (var entry in entriesById)
            {
                if (queryBuilder.ContentTypeId != null && queryBuilder.ContentTypeId.Equals(ContentTypeOf(entry.Value)) == false)
                {
                    continue;
                }

                JToken fields = entry.Value["fields"];
                if (fields == null)
                {
                    continue;
                }

                items.Add(ResolveLinks(fields.DeepClone(), entriesById, queryBuilder.IncludeLevels).ToObject<T>());
            }

            return new ContentfulCollection<T>(items);
        }

        private static string ReachableFolder()
        {
            string folder = Environment.GetEnvironmentVariable(FolderSettingName);
            if (string.IsNullOrEmpty(folder) || Directory.Exists(folder) == false)
            {
                return null;
            }

            return folder;
        }

        private static string ContentTypeOf(JObject entry)
        {
            JToken contentType = entry["sys"]?["contentType"];
            if (contentType == null)
            {
                return null;
            }

            if (contentType.Type == JTokenType.String)
            {
                return (string)contentType;
            }

            return (string)contentType["sys"]?["id"];
        }

        /// <summary>
        /// Replaces entry links by the linked entry's fields, down to the given depth; links
        /// past that depth, or to entries that are not there, stay as they are.
        /// </summary>
        private static JToken ResolveLinks(JToken token, Dictionary<string, JObject> entriesById, int levels)
        {
            if (levels <= 0)
            {
                return token;
            }

            if (token is JObject obj)
            {
                JToken sys = obj["sys"];
                if (sys != null && (string)sys["type"] == "Link" && (string)sys["linkType"] == "Entry")
                {
                    if (entriesById.TryGetValue((string)sys["id"] ?? string.Empty, out JObject linked) && linked["fields"] != null)
                    {
                        return ResolveLinks(linked["fields"].DeepClone(), entriesById, levels - 1);
                    }

                    return token;
                }

                foreach (var property in obj.Properties().ToList())
                {
                    property.Value = ResolveLinks(property.Value, entriesById, levels);
                }
            }
            else if (token is JArray array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    array[i] = ResolveLinks(array[i], entriesById, levels);
                }
            }

            return token;
        }
    }
}

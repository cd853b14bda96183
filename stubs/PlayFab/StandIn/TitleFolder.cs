// Part of the PlayFab SDK stand-in: the title's data on disk. The folder is named by the
// PLAYFAB_STANDIN_DIR environment variable (default: "PlayFabStandIn" under the user's local
// application data folder). What it holds:
//   players.json             the players (written by the server: ids, logins, name, avatar,
//                            inventory, virtual currency, statistics, ad views, used receipts)
//   title-data.json          { "key": "value", ... } returned by GetTitleData
//   virtual-currencies.json  { "GP": 0, ... } the balances a new player starts with
//   catalog.json             [ CatalogItem, ... ] as ClientModels.CatalogItem
//   stores/<StoreId>.json    { "StoreId", "CatalogVersion", "MarketingData", "Store": [ StoreItem, ... ] }
//   ad-placements.json       [ { "AppId", "PlacementId", "PlacementName", "PlacementViewsPerReset",
//                              "PlacementViewsResetMinutes", "Rewards": [ { "RewardId", "RewardName",
//                              "RewardDescription", "RewardAssetUrl", "ItemGrants": [ItemId],
//                              "VirtualCurrencyGrants": {}, "StatisticIncrements": {} } ] } ]
//   ad-activity.log          one line per reported ad activity
//   content/<key>            the content files GetContentDownloadUrl points at
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace PlayFab.StandIn
{
    internal class PlayerRecord
    {
        public string PlayFabId;
        public string CustomId;
        public string AndroidDeviceId;
        public string GoogleId;
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
        public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        public List<ItemInstance> Inventory = new List<ItemInstance>();
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public Dictionary<string, AdViewRecord> AdViews = new Dictionary<string, AdViewRecord>();
        public List<string> UsedReceipts = new List<string>();
    }

    internal class AdViewRecord
    {
        public int Views;
        public DateTime WindowStart;
    }

    internal class AdPlacementSetting
    {
        public string AppId;
        public string PlacementId;
        public string PlacementName;
        /// <summary>
        /// Null: no limit.
        /// </summary>
        public int? PlacementViewsPerReset;
        public double? PlacementViewsResetMinutes;
        public List<AdRewardSetting> Rewards = new List<AdRewardSetting>();
    }

    internal class AdRewardSetting
    {
        public string RewardId;
        public string RewardName;
        public string RewardDescription;
        public string RewardAssetUrl;
        public List<string> ItemGrants = new List<string>();
        public Dictionary<string, int> VirtualCurrencyGrants = new Dictionary<string, int>();
        public Dictionary<string, int> StatisticIncrements = new Dictionary<string, int>();
    }

    internal class TitleFolder
    {
        public const string FolderSettingName = "PLAYFAB_STANDIN_DIR";

        public string Root { get; private set; }

        public TitleFolder()
        {
            Root = Environment.GetEnvironmentVariable(FolderSettingName);
            if (string.IsNullOrEmpty(Root))
            {
                Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PlayFabStandIn");
            }

            Directory.CreateDirectory(Root);
        }

        public List<PlayerRecord> LoadPlayers()
        {
            return Read<List<PlayerRecord>>("players.json") ?? new List<PlayerRecord>();
        }

        /// <summary>
        /// Written to a side file first, so a crash never leaves half a player list.
        /// </summary>
        public void SavePlayers(List<PlayerRecord> players)
        {
            string path = Path.Combine(Root, "players.json");
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(players, Formatting.Indented));
            File.Move(path + ".tmp", path, true);
        }

        public Dictionary<string, string> TitleData()
        {
            return Read<Dictionary<string, string>>("title-data.json") ?? new Dictionary<string, string>();
        }

        public Dictionary<string, int> InitialVirtualCurrency()
        {
            return Read<Dictionary<string, int>>("virtual-currencies.json") ?? new Dictionary<string, int>();
        }

        public List<CatalogItem> Catalog()
        {
            return Read<List<CatalogItem>>("catalog.json") ?? new List<CatalogItem>();
        }

        /// <summary>
        /// Null when the store file is not there.
        /// </summary>
        public GetStoreItemsResult Store(string storeId)
        {
            if (string.IsNullOrEmpty(storeId) || storeId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }

            return Read<GetStoreItemsResult>(Path.Combine("stores", storeId + ".json"));
        }

        public List<AdPlacementSetting> AdPlacements()
        {
            return Read<List<AdPlacementSetting>>("ad-placements.json") ?? new List<AdPlacementSetting>();
        }

        public void AppendAdActivity(string line)
        {
            File.AppendAllText(Path.Combine(Root, "ad-activity.log"), line + Environment.NewLine);
        }

        /// <summary>
        /// The content file for a key, or null when the key leaves the content folder or names
        /// no file.
        /// </summary>
        public string ContentPath(string key)
        {
            string contentRoot = Path.GetFullPath(Path.Combine(Root, "content"));
            string path = Path.GetFullPath(Path.Combine(contentRoot, key.TrimStart('/')));
            if (path.StartsWith(contentRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal) == false || File.Exists(path) == false)
            {
                return null;
            }

            return path;
        }

        private T Read<T>(string relativePath) where T : class
        {
            string path = Path.Combine(Root, relativePath);
            if (File.Exists(path) == false)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
    }
}

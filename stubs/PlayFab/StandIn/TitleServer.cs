// Part of the PlayFab SDK stand-in: the title's server. It listens on 127.0.0.1 (a free port,
// started on first use) for the client calls, posted as JSON by whatever transport is plugged
// in, and serves the content files over plain GET. Players, title data, catalog, stores,
// inventory and virtual currency live in the TitleFolder; sessions live as long as the process.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.StandIn
{
    internal class TitleServerException : Exception
    {
        public PlayFabErrorCode Code { get; private set; }

        public TitleServerException(PlayFabErrorCode code, string message) : base(message)
        {
            Code = code;
        }
    }

    internal class TitleServer
    {
        static readonly Lazy<TitleServer> instance = new Lazy<TitleServer>(() => new TitleServer());
        public static TitleServer Instance => instance.Value;

        readonly object gate = new object();
        readonly TitleFolder folder;
        readonly HttpListener listener;
        readonly string baseUrl;
        readonly Dictionary<string, string> playFabIdBySessionTicket = new Dictionary<string, string>();
        readonly Dictionary<string, Func<JObject, PlayerRecord, List<PlayerRecord>, object>> calls;

        private TitleServer()
        {
            folder = new TitleFolder();

            // A port the system has just handed out, so the listener does not collide with
            // another process.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            baseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();

            calls = new Dictionary<string, Func<JObject, PlayerRecord, List<PlayerRecord>, object>>()
            {
                ["/Client/LinkGoogleAccount"] = LinkGoogleAccount,
                ["/Client/LinkAndroidDeviceID"] = LinkAndroidDeviceId,
                ["/Client/UpdateUserTitleDisplayName"] = UpdateUserTitleDisplayName,
                ["/Client/UpdateAvatarUrl"] = UpdateAvatarUrl,
                ["/Client/GetPlayerCombinedInfo"] = GetPlayerCombinedInfo,
                ["/Client/GetContentDownloadUrl"] = GetContentDownloadUrl,
                ["/Client/GetTitleData"] = (body, player, players) => new GetTitleDataResult() { Data = folder.TitleData() },
                ["/Client/GetCatalogItems"] = GetCatalogItems,
                ["/Client/GetStoreItems"] = GetStoreItems,
                ["/Client/GetUserInventory"] = (body, player, players) => new GetUserInventoryResult() { Inventory = player.Inventory, VirtualCurrency = player.VirtualCurrency },
                ["/Client/PurchaseItem"] = PurchaseItem,
                ["/Client/ValidateGooglePlayPurchase"] = ValidateGooglePlayPurchase,
                ["/Client/GetAdPlacements"] = GetAdPlacements,
                ["/Client/ReportAdActivity"] = ReportAdActivity,
                ["/Client/RewardAdActivity"] = RewardAdActivity,
            };

            Task.Run(ListenAsync);
        }

        public string UrlFor(string apiPath)
        {
            return baseUrl + apiPath;
        }

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "GET" && path.StartsWith("/Content/", StringComparison.Ordinal))
                {
                    AnswerContent(context, Uri.UnescapeDataString(path.Substring("/Content/".Length)));
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                JObject envelope;
                try
                {
                    object data = Call(path, string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body), context.Request.Headers["X-Authorization"]);
                    envelope = new JObject() { ["code"] = 200, ["status"] = "OK", ["data"] = JToken.FromObject(data, Serializer) };
                }
                catch (TitleServerException e)
                {
                    envelope = ErrorEnvelope(e.Code, e.Message);
                }
                catch (JsonException e)
                {
                    envelope = ErrorEnvelope(PlayFabErrorCode.InvalidParams, "Request body is not valid: " + e.Message);
                }

                byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
                context.Response.StatusCode = (int)envelope["code"];
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }

        private void AnswerContent(HttpListenerContext context, string key)
        {
            string path = folder.ContentPath(key);
            if (path == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            using (var file = File.OpenRead(path))
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = file.Length;
                file.CopyTo(context.Response.OutputStream);
            }

            context.Response.Close();
        }

        static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

        private static JObject ErrorEnvelope(PlayFabErrorCode code, string message)
        {
            int httpCode = code == PlayFabErrorCode.NotAuthenticated ? 401 : 400;
            return new JObject()
            {
                ["code"] = httpCode,
                ["status"] = httpCode == 401 ? "Unauthorized" : "BadRequest",
                ["error"] = code.ToString(),
                ["errorMessage"] = message
            };
        }

        /// <summary>
        /// One call at a time: the players are read, changed and written back under one lock.
        /// </summary>
        private object Call(string path, JObject body, string sessionTicket)
        {
            lock (gate)
            {
                List<PlayerRecord> players = folder.LoadPlayers();
                object result;

                if (path == "/Client/LoginWithCustomID")
                {
                    var request = body.ToObject<LoginWithCustomIDRequest>();
                    result = Login(players, "CustomId", request.CustomId, request.CreateAccount, request.InfoRequestParameters, p => p.CustomId == request.CustomId, p => p.CustomId = request.CustomId);
                }
                else if (path == "/Client/LoginWithAndroidDeviceID")
                {
                    var request = body.ToObject<LoginWithAndroidDeviceIDRequest>();
                    result = Login(players, "AndroidDeviceId", request.AndroidDeviceId, request.CreateAccount, request.InfoRequestParameters, p => p.AndroidDeviceId == request.AndroidDeviceId, p => p.AndroidDeviceId = request.AndroidDeviceId);
                }
                else if (path == "/Client/LoginWithGoogleAccount")
                {
                    var request = body.ToObject<LoginWithGoogleAccountRequest>();
                    string googleId = GoogleIdFromAuthCode(request.ServerAuthCode);
                    result = Login(players, "ServerAuthCode", googleId, request.CreateAccount, request.InfoRequestParameters, p => p.GoogleId == googleId, p => p.GoogleId = googleId);
                }
                else if (calls.TryGetValue(path, out var call))
                {
                    string playFabId = null;
                    if (sessionTicket == null || playFabIdBySessionTicket.TryGetValue(sessionTicket, out playFabId) == false)
                    {
                        throw new TitleServerException(PlayFabErrorCode.NotAuthenticated, "Session ticket is missing or expired");
                    }

                    PlayerRecord player = players.FirstOrDefault(a => a.PlayFabId == playFabId);
                    if (player == null)
                    {
                        throw new TitleServerException(PlayFabErrorCode.AccountNotFound, "The session's player no longer exists");
                    }

                    result = call(body, player, players);
                }
                else
                {
                    throw new TitleServerException(PlayFabErrorCode.InvalidParams, "Unknown API call " + path);
                }

                folder.SavePlayers(players);
                return result;
            }
        }

        #region Sign-in and accounts

        /// <summary>
        /// The Google sign-in stand-in hands out one server auth code per local Google account,
        /// so the code names the account.
        /// </summary>
        private static string GoogleIdFromAuthCode(string serverAuthCode)
        {
            if (string.IsNullOrEmpty(serverAuthCode))
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidParams, "ServerAuthCode is required");
            }

            return serverAuthCode;
        }

        private LoginResult Login(List<PlayerRecord> players, string idName, string id, bool? createAccount, GetPlayerCombinedInfoRequestParams info, Func<PlayerRecord, bool> matches, Action<PlayerRecord> setId)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidParams, idName + " is required");
            }

            PlayerRecord player = players.FirstOrDefault(matches);
            if (player == null)
            {
                if (createAccount != true)
                {
                    throw new TitleServerException(PlayFabErrorCode.AccountNotFound, "User not found");
                }

                player = new PlayerRecord()
                {
                    PlayFabId = NewId(),
                    Created = DateTime.UtcNow,
                    VirtualCurrency = folder.InitialVirtualCurrency()
                };
                setId(player);
                players.Add(player);
            }

            string ticket = player.PlayFabId + "-" + Guid.NewGuid().ToString("N");
            playFabIdBySessionTicket[ticket] = player.PlayFabId;

            return new LoginResult()
            {
                SessionTicket = ticket,
                PlayFabId = player.PlayFabId,
                EntityToken = new EntityTokenResponse() { EntityToken = Guid.NewGuid().ToString("N") },
                InfoResultPayload = Payload(player, info)
            };
        }

        private GetPlayerCombinedInfoResultPayload Payload(PlayerRecord player, GetPlayerCombinedInfoRequestParams info)
        {
            var payload = new GetPlayerCombinedInfoResultPayload();
            if (info == null)
            {
                return payload;
            }

            if (info.GetUserAccountInfo)
            {
                payload.AccountInfo = new UserAccountInfo()
                {
                    PlayFabId = player.PlayFabId,
                    TitleInfo = new UserTitleInfo() { DisplayName = player.DisplayName, AvatarUrl = player.AvatarUrl },
                    AndroidDeviceInfo = player.AndroidDeviceId == null ? null : new UserAndroidDeviceInfo() { AndroidDeviceId = player.AndroidDeviceId },
                    CustomIdInfo = player.CustomId == null ? null : new UserCustomIdInfo() { CustomId = player.CustomId },
                    GoogleInfo = player.GoogleId == null ? null : new UserGoogleInfo() { GoogleId = player.GoogleId }
                };
            }

            if (info.GetPlayerProfile)
            {
                payload.PlayerProfile = new PlayerProfileModel() { PlayerId = player.PlayFabId };
            }

            if (info.GetUserVirtualCurrency)
            {
                payload.UserVirtualCurrency = new Dictionary<string, int>(player.VirtualCurrency);
            }

            if (info.GetTitleData)
            {
                payload.TitleData = folder.TitleData();
            }

            return payload;
        }

        private object LinkGoogleAccount(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<LinkGoogleAccountRequest>();
            string googleId = GoogleIdFromAuthCode(request.ServerAuthCode);
            Link(players, player, request.ForceLink == true, googleId, p => p.GoogleId, (p, v) => p.GoogleId = v, PlayFabErrorCode.LinkedAccountAlreadyClaimed);
            return new LinkGoogleAccountResult();
        }

        private object LinkAndroidDeviceId(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<LinkAndroidDeviceIDRequest>();
            if (string.IsNullOrEmpty(request.AndroidDeviceId))
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required");
            }

            Link(players, player, request.ForceLink == true, request.AndroidDeviceId, p => p.AndroidDeviceId, (p, v) => p.AndroidDeviceId = v, PlayFabErrorCode.LinkedDeviceAlreadyClaimed);
            return new LinkAndroidDeviceIDResult();
        }

        /// <summary>
        /// A login id belongs to one player. Without ForceLink, linking one that another player
        /// holds, or replacing the player's own different one, fails; with it the id moves.
        /// </summary>
        private static void Link(List<PlayerRecord> players, PlayerRecord player, bool forceLink, string id, Func<PlayerRecord, string> get, Action<PlayerRecord, string> set, PlayFabErrorCode claimedError)
        {
            PlayerRecord holder = players.FirstOrDefault(a => get(a) == id);
            if (holder == player)
            {
                return;
            }

            if (holder != null)
            {
                if (forceLink == false)
                {
                    throw new TitleServerException(claimedError, "That login is already linked to another player");
                }

                set(holder, null);
            }

            if (get(player) != null && forceLink == false)
            {
                throw new TitleServerException(PlayFabErrorCode.AccountAlreadyLinked, "This player already has a different login of that kind");
            }

            set(player, id);
        }

        private object UpdateUserTitleDisplayName(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<UpdateUserTitleDisplayNameRequest>();
            string name = request.DisplayName;
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25)
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidDisplayName, "Display name must be between 3 and 25 characters");
            }

            if (players.Any(a => a != player && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new TitleServerException(PlayFabErrorCode.NameNotAvailable, "Name not available");
            }

            player.DisplayName = name;
            return new UpdateUserTitleDisplayNameResult() { DisplayName = name };
        }

        private object UpdateAvatarUrl(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            player.AvatarUrl = body.ToObject<UpdateAvatarUrlRequest>().ImageUrl;
            return new EmptyResponse();
        }

        private object GetPlayerCombinedInfo(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<GetPlayerCombinedInfoRequest>();
            PlayerRecord asked = string.IsNullOrEmpty(request.PlayFabId) ? player : players.FirstOrDefault(a => a.PlayFabId == request.PlayFabId);
            if (asked == null)
            {
                throw new TitleServerException(PlayFabErrorCode.AccountNotFound, "User not found");
            }

            return new GetPlayerCombinedInfoResult() { InfoResultPayload = Payload(asked, request.InfoRequestParameters) };
        }

        #endregion

        #region Title data and content

        /// <summary>
        /// Like a signed URL, the address is handed out whether or not the file is there; a
        /// missing file answers 404 when fetched.
        /// </summary>
        private object GetContentDownloadUrl(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<GetContentDownloadUrlRequest>();
            if (string.IsNullOrEmpty(request.Key))
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidParams, "Key is required");
            }

            string escapedKey = string.Join("/", request.Key.TrimStart('/').Split('/').Select(Uri.EscapeDataString));
            return new GetContentDownloadUrlResult() { URL = baseUrl + "/Content/" + escapedKey };
        }

        #endregion

        #region Catalog, stores, inventory and purchases

        private IEnumerable<CatalogItem> CatalogFor(string catalogVersion)
        {
            return folder.Catalog().Where(a => catalogVersion == null || a.CatalogVersion == null || a.CatalogVersion == catalogVersion);
        }

        private object GetCatalogItems(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            return new GetCatalogItemsResult() { Catalog = CatalogFor(body.ToObject<GetCatalogItemsRequest>().CatalogVersion).ToList() };
        }

        private object GetStoreItems(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<GetStoreItemsRequest>();
            GetStoreItemsResult store = folder.Store(request.StoreId);
            if (store == null)
            {
                throw new TitleServerException(PlayFabErrorCode.StoreNotFound, "Store not found: " + request.StoreId);
            }

            store.StoreId = request.StoreId;
            store.Store = store.Store ?? new List<StoreItem>();
            return store;
        }

        /// <summary>
        /// The price is the store's when a store is named, the catalog's otherwise; it must be
        /// the price the client saw, and the balance must cover it.
        /// </summary>
        private object PurchaseItem(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<PurchaseItemRequest>();
            var catalog = CatalogFor(request.CatalogVersion).ToList();
            CatalogItem item = catalog.FirstOrDefault(a => a.ItemId == request.ItemId);
            if (item == null)
            {
                throw new TitleServerException(PlayFabErrorCode.ItemNotFound, "Item not found: " + request.ItemId);
            }

            Dictionary<string, uint> prices = item.VirtualCurrencyPrices;
            if (string.IsNullOrEmpty(request.StoreId) == false)
            {
                GetStoreItemsResult store = folder.Store(request.StoreId);
                if (store == null)
                {
                    throw new TitleServerException(PlayFabErrorCode.StoreNotFound, "Store not found: " + request.StoreId);
                }

                StoreItem storeItem = (store.Store ?? new List<StoreItem>()).FirstOrDefault(a => a.ItemId == request.ItemId);
                if (storeItem == null)
                {
                    throw new TitleServerException(PlayFabErrorCode.ItemNotFound, "Item is not in store " + request.StoreId);
                }

                prices = storeItem.VirtualCurrencyPrices;
            }

            if (string.IsNullOrEmpty(request.VirtualCurrency) || prices == null || prices.TryGetValue(request.VirtualCurrency, out uint price) == false)
            {
                throw new TitleServerException(PlayFabErrorCode.WrongVirtualCurrency, "Item has no price in " + request.VirtualCurrency);
            }

            if (request.Price != price)
            {
                throw new TitleServerException(PlayFabErrorCode.WrongPrice, "Price is " + price + ", not " + request.Price);
            }

            player.VirtualCurrency.TryGetValue(request.VirtualCurrency, out int balance);
            if (balance < price)
            {
                throw new TitleServerException(PlayFabErrorCode.InsufficientFunds, "Insufficient funds: " + balance + " " + request.VirtualCurrency + ", price " + price);
            }

            player.VirtualCurrency[request.VirtualCurrency] = balance - (int)price;
            return new PurchaseItemResult() { Items = Grant(player, item, catalog, 0) };
        }

        /// <summary>
        /// Gives the player one instance of the item, the items a bundle holds and the currency
        /// it carries; the instances come back bundle first.
        /// </summary>
        private static List<ItemInstance> Grant(PlayerRecord player, CatalogItem item, List<CatalogItem> catalog, int depth)
        {
            var granted = new List<ItemInstance>();
            var instance = new ItemInstance()
            {
                ItemId = item.ItemId,
                ItemInstanceId = NewId(),
                CatalogVersion = item.CatalogVersion,
                DisplayName = item.DisplayName,
                ItemClass = item.ItemClass,
                RemainingUses = item.Consumable?.UsageCount == null ? null : (int?)item.Consumable.UsageCount.Value
            };
            player.Inventory.Add(instance);
            granted.Add(instance);

            if (item.Bundle != null && depth < 8)
            {
                foreach (string bundledId in item.Bundle.BundledItems ?? new List<string>())
                {
                    CatalogItem bundled = catalog.FirstOrDefault(a => a.ItemId == bundledId);
                    if (bundled != null)
                    {
                        granted.AddRange(Grant(player, bundled, catalog, depth + 1));
                    }
                }

                foreach (var currency in item.Bundle.BundledVirtualCurrencies ?? new Dictionary<string, uint>())
                {
                    player.VirtualCurrency.TryGetValue(currency.Key, out int balance);
                    player.VirtualCurrency[currency.Key] = balance + (int)currency.Value;
                }
            }

            return granted;
        }

        /// <summary>
        /// Grants the catalog item named by the receipt's productId, once per purchase token.
        /// </summary>
        private object ValidateGooglePlayPurchase(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<ValidateGooglePlayPurchaseRequest>();
            JObject receipt;
            try
            {
                receipt = JObject.Parse(request.ReceiptJson ?? string.Empty);
            }
            catch (JsonException)
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidReceipt, "ReceiptJson is not a Google Play purchase");
            }

            string productId = (string)receipt["productId"];
            string token = (string)receipt["purchaseToken"];
            if (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(token))
            {
                throw new TitleServerException(PlayFabErrorCode.InvalidReceipt, "Receipt has no productId or purchaseToken");
            }

            if (players.Any(a => a.UsedReceipts.Contains(token)))
            {
                throw new TitleServerException(PlayFabErrorCode.ReceiptAlreadyUsed, "Receipt already used");
            }

            var catalog = CatalogFor(request.CatalogVersion).ToList();
            CatalogItem item = catalog.FirstOrDefault(a => a.ItemId == productId);
            if (item == null)
            {
                throw new TitleServerException(PlayFabErrorCode.ItemNotFound, "Item not found: " + productId);
            }

            player.UsedReceipts.Add(token);
            var fulfillment = new PurchaseReceiptFulfillment() { FulfilledItems = Grant(player, item, catalog, 0) };
            return new ValidateGooglePlayPurchaseResult() { Fulfillments = new List<PurchaseReceiptFulfillment>() { fulfillment } };
        }

        #endregion

        #region Rewarded ads

        /// <summary>
        /// The player's views of a placement in the current reset window.
        /// </summary>
        private static AdViewRecord ViewsOf(PlayerRecord player, AdPlacementSetting placement)
        {
            if (player.AdViews.TryGetValue(placement.PlacementId, out AdViewRecord views) == false)
            {
                views = new AdViewRecord() { WindowStart = DateTime.UtcNow };
                player.AdViews[placement.PlacementId] = views;
            }

            if (placement.PlacementViewsResetMinutes.HasValue && DateTime.UtcNow >= views.WindowStart.AddMinutes(placement.PlacementViewsResetMinutes.Value))
            {
                views.Views = 0;
                views.WindowStart = DateTime.UtcNow;
            }

            return views;
        }

        private static int? ViewsRemaining(PlayerRecord player, AdPlacementSetting placement)
        {
            if (placement.PlacementViewsPerReset.HasValue == false)
            {
                return null;
            }

            return Math.Max(0, placement.PlacementViewsPerReset.Value - ViewsOf(player, placement).Views);
        }

        private static double? MinutesToReset(PlayerRecord player, AdPlacementSetting placement)
        {
            if (placement.PlacementViewsResetMinutes.HasValue == false)
            {
                return null;
            }

            return Math.Max(0, (ViewsOf(player, placement).WindowStart.AddMinutes(placement.PlacementViewsResetMinutes.Value) - DateTime.UtcNow).TotalMinutes);
        }

        private object GetAdPlacements(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<GetAdPlacementsRequest>();
            var details = new List<AdPlacementDetails>();
            foreach (var placement in folder.AdPlacements())
            {
                if (request.AppId != null && placement.AppId != request.AppId)
                {
                    continue;
                }

                if (request.Identifier != null
                    && (request.Identifier.Id != null && placement.PlacementId != request.Identifier.Id
                        || request.Identifier.Name != null && placement.PlacementName != request.Identifier.Name))
                {
                    continue;
                }

                foreach (var reward in placement.Rewards)
                {
                    details.Add(new AdPlacementDetails()
                    {
                        PlacementId = placement.PlacementId,
                        PlacementName = placement.PlacementName,
                        PlacementViewsRemaining = ViewsRemaining(player, placement),
                        PlacementViewsResetMinutes = MinutesToReset(player, placement),
                        RewardAssetUrl = reward.RewardAssetUrl,
                        RewardDescription = reward.RewardDescription,
                        RewardId = reward.RewardId,
                        RewardName = reward.RewardName
                    });
                }
            }

            return new GetAdPlacementsResult() { AdPlacements = details };
        }

        private (AdPlacementSetting, AdRewardSetting) FindReward(string placementId, string rewardId)
        {
            AdPlacementSetting placement = folder.AdPlacements().FirstOrDefault(a => a.PlacementId == placementId);
            AdRewardSetting reward = placement?.Rewards.FirstOrDefault(a => a.RewardId == rewardId);
            if (reward == null)
            {
                throw new TitleServerException(PlayFabErrorCode.AdPlacementNotFound, "No reward " + rewardId + " in placement " + placementId);
            }

            return (placement, reward);
        }

        private object ReportAdActivity(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<ReportAdActivityRequest>();
            FindReward(request.PlacementId, request.RewardId);
            folder.AppendAdActivity(string.Join("\t", DateTime.UtcNow.ToString("o"), player.PlayFabId, request.PlacementId, request.RewardId, request.Activity));
            return new ReportAdActivityResult();
        }

        private object RewardAdActivity(JObject body, PlayerRecord player, List<PlayerRecord> players)
        {
            var request = body.ToObject<RewardAdActivityRequest>();
            var (placement, reward) = FindReward(request.PlacementId, request.RewardId);

            if (ViewsRemaining(player, placement) == 0)
            {
                throw new TitleServerException(PlayFabErrorCode.AllAdPlacementViewsAlreadyConsumed, "All views of this placement are used until it resets");
            }

            ViewsOf(player, placement).Views++;

            var catalog = folder.Catalog();
            var results = new AdRewardResults()
            {
                GrantedItems = new List<ItemInstance>(),
                GrantedVirtualCurrencies = new Dictionary<string, int>(reward.VirtualCurrencyGrants),
                IncrementedStatistics = new Dictionary<string, int>(reward.StatisticIncrements)
            };

            foreach (string itemId in reward.ItemGrants)
            {
                CatalogItem item = catalog.FirstOrDefault(a => a.ItemId == itemId);
                if (item != null)
                {
                    results.GrantedItems.AddRange(Grant(player, item, catalog, 0));
                }
            }

            foreach (var currency in reward.VirtualCurrencyGrants)
            {
                player.VirtualCurrency.TryGetValue(currency.Key, out int balance);
                player.VirtualCurrency[currency.Key] = balance + currency.Value;
            }

            foreach (var statistic in reward.StatisticIncrements)
            {
                player.Statistics.TryGetValue(statistic.Key, out int value);
                player.Statistics[statistic.Key] = value + statistic.Value;
            }

            return new RewardAdActivityResult()
            {
                PlacementId = placement.PlacementId,
                PlacementName = placement.PlacementName,
                RewardId = reward.RewardId,
                PlacementViewsRemaining = ViewsRemaining(player, placement),
                PlacementViewsResetMinutes = MinutesToReset(player, placement),
                RewardResults = results
            };
        }

        #endregion

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        }
    }
}

// Stand-in for the PlayFab SDK's PlayFabClientAPI: the client calls the project makes (sign-in,
// links, profile, title data, content, catalog, stores, inventory, purchases, rewarded ads).
// Each call is posted through the transport plug-in to this stand-in's title server (see
// StandIn/TitleServer.cs), which keeps its data in a folder.
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.StandIn;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public static Task<PlayFabResult<LoginResult>> LoginWithCustomIDAsync(LoginWithCustomIDRequest request)
        {
            return PlayFabHttp.LoginAsync(request, "/Client/LoginWithCustomID");
        }

        public static Task<PlayFabResult<LoginResult>> LoginWithAndroidDeviceIDAsync(LoginWithAndroidDeviceIDRequest request)
        {
            return PlayFabHttp.LoginAsync(request, "/Client/LoginWithAndroidDeviceID");
        }

        public static Task<PlayFabResult<LoginResult>> LoginWithGoogleAccountAsync(LoginWithGoogleAccountRequest request)
        {
            return PlayFabHttp.LoginAsync(request, "/Client/LoginWithGoogleAccount");
        }

        public static Task<PlayFabResult<LinkGoogleAccountResult>> LinkGoogleAccountAsync(LinkGoogleAccountRequest request)
        {
            return PlayFabHttp.PostAsync<LinkGoogleAccountResult>(request, "/Client/LinkGoogleAccount");
        }

        public static Task<PlayFabResult<LinkAndroidDeviceIDResult>> LinkAndroidDeviceIDAsync(LinkAndroidDeviceIDRequest request)
        {
            return PlayFabHttp.PostAsync<LinkAndroidDeviceIDResult>(request, "/Client/LinkAndroidDeviceID");
        }

        public static Task<PlayFabResult<UpdateUserTitleDisplayNameResult>> UpdateUserTitleDisplayNameAsync(UpdateUserTitleDisplayNameRequest request)
        {
            return PlayFabHttp.PostAsync<UpdateUserTitleDisplayNameResult>(request, "/Client/UpdateUserTitleDisplayName");
        }

        public static Task<PlayFabResult<EmptyResponse>> UpdateAvatarUrlAsync(UpdateAvatarUrlRequest request)
        {
            return PlayFabHttp.PostAsync<EmptyResponse>(request, "/Client/UpdateAvatarUrl");
        }

        public static Task<PlayFabResult<GetPlayerCombinedInfoResult>> GetPlayerCombinedInfoAsync(GetPlayerCombinedInfoRequest request)
        {
            return PlayFabHttp.PostAsync<GetPlayerCombinedInfoResult>(request, "/Client/GetPlayerCombinedInfo");
        }

        public static Task<PlayFabResult<GetContentDownloadUrlResult>> GetContentDownloadUrlAsync(GetContentDownloadUrlRequest request)
        {
            return PlayFabHttp.PostAsync<GetContentDownloadUrlResult>(request, "/Client/GetContentDownloadUrl");
        }

        public static Task<PlayFabResult<GetTitleDataResult>> GetTitleDataAsync(GetTitleDataRequest request)
        {
            return PlayFabHttp.PostAsync<GetTitleDataResult>(request, "/Client/GetTitleData");
        }

        public static Task<PlayFabResult<GetCatalogItemsResult>> GetCatalogItemsAsync(GetCatalogItemsRequest request)
        {
            return PlayFabHttp.PostAsync<GetCatalogItemsResult>(request, "/Client/GetCatalogItems");
        }

        public static Task<PlayFabResult<GetStoreItemsResult>> GetStoreItemsAsync(GetStoreItemsRequest request)
        {
            return PlayFabHttp.PostAsync<GetStoreItemsResult>(request, "/Client/GetStoreItems");
        }

        public static Task<PlayFabResult<GetUserInventoryResult>> GetUserInventoryAsync(GetUserInventoryRequest request)
        {
            return PlayFabHttp.PostAsync<GetUserInventoryResult>(request, "/Client/GetUserInventory");
        }

        public static Task<PlayFabResult<PurchaseItemResult>> PurchaseItemAsync(PurchaseItemRequest request)
        {
            return PlayFabHttp.PostAsync<PurchaseItemResult>(request, "/Client/PurchaseItem");
        }

        public static Task<PlayFabResult<ValidateGooglePlayPurchaseResult>> ValidateGooglePlayPurchaseAsync(ValidateGooglePlayPurchaseRequest request)
        {
            return PlayFabHttp.PostAsync<ValidateGooglePlayPurchaseResult>(request, "/Client/ValidateGooglePlayPurchase");
        }

        public static Task<PlayFabResult<GetAdPlacementsResult>> GetAdPlacementsAsync(GetAdPlacementsRequest request)
        {
            return PlayFabHttp.PostAsync<GetAdPlacementsResult>(request, "/Client/GetAdPlacements");
        }

        public static Task<PlayFabResult<ReportAdActivityResult>> ReportAdActivityAsync(ReportAdActivityRequest request)
        {
            return PlayFabHttp.PostAsync<ReportAdActivityResult>(request, "/Client/ReportAdActivity");
        }

        public static Task<PlayFabResult<RewardAdActivityResult>> RewardAdActivityAsync(RewardAdActivityRequest request)
        {
            return PlayFabHttp.PostAsync<RewardAdActivityResult>(request, "/Client/RewardAdActivity");
        }
    }

    /// <summary>
    /// Posts a request through the transport and reads the answer envelope
    /// { "code", "status", "data" } or { "code", "status", "error", "errorMessage", "errorDetails" }.
    /// </summary>
    internal static class PlayFabHttp
    {
        internal static async Task<PlayFabResult<LoginResult>> LoginAsync(PlayFabRequestCommon request, string apiPath)
        {
            var result = await PostAsync<LoginResult>(request, apiPath, false);
            if (result.Result != null)
            {
                // As the SDK does, the login result carries the session later calls are made for.
                result.Result.AuthenticationContext = new PlayFabAuthenticationContext()
                {
                    ClientSessionTicket = result.Result.SessionTicket,
                    PlayFabId = result.Result.PlayFabId,
                    EntityToken = result.Result.EntityToken?.EntityToken
                };
            }

            return result;
        }

        internal static async Task<PlayFabResult<T>> PostAsync<T>(PlayFabRequestCommon request, string apiPath, bool needsSession = true) where T : class
        {
            var headers = new Dictionary<string, string>();
            headers["X-PlayFabSDK"] = "PlayFabStandIn";
            if (string.IsNullOrEmpty(PlayFabSettings.staticSettings.TitleId) == false)
            {
                headers["X-TitleId"] = PlayFabSettings.staticSettings.TitleId;
            }

            if (needsSession)
            {
                string ticket = request?.AuthenticationContext?.ClientSessionTicket;
                if (string.IsNullOrEmpty(ticket))
                {
                    return new PlayFabResult<T>()
                    {
                        Error = new PlayFabError() { HttpCode = 401, HttpStatus = "Unauthorized", Error = PlayFabErrorCode.NotAuthenticated, ErrorMessage = "Must be logged in to call this method" }
                    };
                }

                headers["X-Authorization"] = ticket;
            }

            object answer = await PluginManager.GetTransport().DoPost(TitleServer.Instance.UrlFor(apiPath), request, headers);
            if (answer is PlayFabError error)
            {
                return new PlayFabResult<T>() { Error = error };
            }

            JObject envelope;
            try
            {
                envelope = JObject.Parse(answer as string ?? string.Empty);
            }
            catch (Exception e)
            {
                return new PlayFabResult<T>()
                {
                    Error = new PlayFabError() { HttpCode = 500, HttpStatus = "InternalServerError", Error = PlayFabErrorCode.Unknown, ErrorMessage = "Unreadable answer: " + e.Message }
                };
            }

            int code = (int?)envelope["code"] ?? 500;
            if (code == 200)
            {
                JToken data = envelope["data"];
                return new PlayFabResult<T>() { Result = data == null ? Activator.CreateInstance<T>() : data.ToObject<T>() };
            }

            Enum.TryParse((string)envelope["error"], out PlayFabErrorCode errorCode);
            return new PlayFabResult<T>()
            {
                Error = new PlayFabError()
                {
                    HttpCode = code,
                    HttpStatus = (string)envelope["status"],
                    Error = errorCode,
                    ErrorMessage = (string)envelope["errorMessage"],
                    ErrorDetails = envelope["errorDetails"]?.ToObject<Dictionary<string, List<string>>>()
                }
            };
        }
    }
}

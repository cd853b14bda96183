// Stand-in for the PlayFab SDK's PlayFab.ClientModels: the request and result shapes of the
// client calls the project makes, with public fields as the SDK has them. AuthenticationContext
// is not sent in the body: the client turns it into the session header.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PlayFab.ClientModels
{
    public class PlayFabRequestCommon
    {
        [JsonIgnore]
        public PlayFabAuthenticationContext AuthenticationContext;
    }

    /// <summary>
    /// The SDK's result base also carries Request and CustomData, which echo the call, but this one
    /// carries nothing.
    /// </summary>
    public class PlayFabResultCommon
    {
    }

    public class EmptyResponse : PlayFabResultCommon
    {
    }

    #region Sign-in and accounts

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerProfile;
        public bool GetTitleData;
        public bool GetUserAccountInfo;
        public bool GetUserVirtualCurrency;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public PlayerProfileModel PlayerProfile;
        public List<ItemInstance> UserInventory;
        public Dictionary<string, int> UserVirtualCurrency;
        public Dictionary<string, string> TitleData;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public UserTitleInfo TitleInfo;
        public UserAndroidDeviceInfo AndroidDeviceInfo;
        public UserCustomIdInfo CustomIdInfo;
        public UserGoogleInfo GoogleInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public string AvatarUrl;
    }

    public class UserAndroidDeviceInfo
    {
        public string AndroidDeviceId;
    }

    public class UserCustomIdInfo
    {
        public string CustomId;
    }

    public class UserGoogleInfo
    {
        public string GoogleId;
    }

    public class PlayerProfileModel
    {
        public string PlayerId;
    }

    public class EntityTokenResponse
    {
        public string EntityToken;
    }

    public class LoginResult : PlayFabResultCommon
    {
        public string SessionTicket;
        public string PlayFabId;
        public EntityTokenResponse EntityToken;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;

        /// <summary>
        /// Set by the client from the answer; the server does not send it.
        /// </summary>
        [JsonIgnore]
        public PlayFabAuthenticationContext AuthenticationContext;
    }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string CustomId;
        public bool? CreateAccount;
        public string TitleId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDevice;
        public string OS;
        public string AndroidDeviceId;
        public string TitleId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public bool? CreateAccount;
        public string TitleId;
        public string ServerAuthCode;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LinkGoogleAccountRequest : PlayFabRequestCommon
    {
        public bool? ForceLink;
        public string ServerAuthCode;
    }

    public class LinkGoogleAccountResult : PlayFabResultCommon
    {
    }

    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon
    {
        public string AndroidDeviceId;
        public bool? ForceLink;
    }

    public class LinkAndroidDeviceIDResult : PlayFabResultCommon
    {
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class UpdateAvatarUrlRequest : PlayFabRequestCommon
    {
        public string ImageUrl;
    }

    public class GetPlayerCombinedInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoResult : PlayFabResultCommon
    {
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public enum LoginIdentityProvider
    {
        /// <summary>
        /// Only the names match the SDK's enum, which has many more members and numbers them
        /// differently (Custom is not 0 there).
        /// </summary>
        Custom,
        AndroidDevice,
        GooglePlay,
    }

    #endregion

    #region Title data and content

    public class GetContentDownloadUrlRequest : PlayFabRequestCommon
    {
        public bool? ThruCDN;
        public string Key;
    }

    public class GetContentDownloadUrlResult : PlayFabResultCommon
    {
        public string URL;
    }

    /// <summary>
    /// The SDK's request also takes a Keys list to fetch only those entries, but this one always
    /// asks for all title data.
    /// </summary>
    public class GetTitleDataRequest : PlayFabRequestCommon
    {
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    #endregion

    #region Catalog, stores, inventory and purchases

    public class CatalogItemConsumableInfo
    {
        public uint? UsageCount;
        public uint? UsagePeriod;
        public string UsagePeriodGroup;
    }

    public class CatalogItemBundleInfo
    {
        public List<string> BundledItems;
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class CatalogItem
    {
        public string ItemId;
        public string CatalogVersion;
        public string DisplayName;
        public string Description;
        public string ItemClass;
        public List<string> Tags;
        public string ItemImageUrl;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public Dictionary<string, uint> RealCurrencyPrices;
        /// <summary>
        /// A JSON object of string values, as text.
        /// </summary>
        public string CustomData;
        public CatalogItemConsumableInfo Consumable;
        public CatalogItemBundleInfo Bundle;
    }

    public class GetCatalogItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult : PlayFabResultCommon
    {
        public List<CatalogItem> Catalog;
    }

    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public Dictionary<string, uint> RealCurrencyPrices;
        public uint? DisplayPosition;
    }

    public class StoreMarketingModel
    {
        public string DisplayName;
        public string Description;
    }

    public class GetStoreItemsRequest : PlayFabRequestCommon
    {
        public string StoreId;
        public string CatalogVersion;
    }

    public class GetStoreItemsResult : PlayFabResultCommon
    {
        public string StoreId;
        public string CatalogVersion;
        public StoreMarketingModel MarketingData;
        public List<StoreItem> Store;
    }

    public class ItemInstance
    {
        public string CatalogVersion;
        public string DisplayName;
        public string ItemClass;
        public string ItemId;
        public string ItemInstanceId;
        public int? RemainingUses;
    }

    public class GetUserInventoryRequest : PlayFabRequestCommon
    {
    }

    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
        public string StoreId;
        public string CatalogVersion;
    }

    public class PurchaseItemResult : PlayFabResultCommon
    {
        public List<ItemInstance> Items;
    }

    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
    {
        /// <summary>
        /// The purchase as Google Play gives it (its "productId" and "purchaseToken" are read).
        /// </summary>
        public string ReceiptJson;
        public string Signature;
        public string CurrencyCode;
        public uint? PurchasePrice;
        public string CatalogVersion;
    }

    public class PurchaseReceiptFulfillment
    {
        public List<ItemInstance> FulfilledItems;
    }

    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
    {
        public List<PurchaseReceiptFulfillment> Fulfillments;
    }

    #endregion

    #region Rewarded ads

    public class NameIdentifier
    {
        public string Id;
        public string Name;
    }

    public class GetAdPlacementsRequest : PlayFabRequestCommon
    {
        public string AppId;
        public NameIdentifier Identifier;
    }

    public class AdPlacementDetails
    {
        public string PlacementId;
        public string PlacementName;
        public int? PlacementViewsRemaining;
        public double? PlacementViewsResetMinutes;
        public string RewardAssetUrl;
        public string RewardDescription;
        public string RewardId;
        public string RewardName;
    }

    public class GetAdPlacementsResult : PlayFabResultCommon
    {
        public List<AdPlacementDetails> AdPlacements;
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum AdActivity
    {
        Opened,
        Closed,
        Start,
        End,
    }

    public class ReportAdActivityRequest : PlayFabRequestCommon
    {
        public string PlacementId;
        public string RewardId;
        public AdActivity Activity;
    }

    public class ReportAdActivityResult : PlayFabResultCommon
    {
    }

    public class RewardAdActivityRequest : PlayFabRequestCommon
    {
        public string PlacementId;
        public string RewardId;
    }

    public class AdRewardResults
    {
        public List<ItemInstance> GrantedItems;
        public Dictionary<string, int> GrantedVirtualCurrencies;
        public Dictionary<string, int> IncrementedStatistics;
    }

    public class RewardAdActivityResult : PlayFabResultCommon
    {
        public string PlacementId;
        public string PlacementName;
        public string RewardId;
        public int? PlacementViewsRemaining;
        public double? PlacementViewsResetMinutes;
        public AdRewardResults RewardResults;
    }

    #endregion
}

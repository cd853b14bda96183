/*
 * Pairs a name with an ad unit identifier for each of two rewarded ads, one for exporting a game
 * and one for getting coins.
 */
namespace PocketGameDeveloper {
    public static class PocketAdConstants {
        public const string ExportGameRewardedAdName = "ExportGameAd";
        public const string ExportGameRewardedAdId = "ca-app-pub-XXXXXXXXXXXXXXXX/EXPORT_GAME_AD_UNIT_ID";
        public const string GetCoinsRewardedAdName = "GetCoinsAd";
        public const string GetCoinsRewardedAdId = "ca-app-pub-XXXXXXXXXXXXXXXX/GET_COINS_AD_UNIT_ID";
    }
}

// Stand-in for the PlayFab SDK's settings (PlayFabSettings.staticSettings), written from the
// project's callers: the title id every request is sent for.
namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static readonly PlayFabApiSettings staticSettings = new PlayFabApiSettings();
    }

    public class PlayFabApiSettings
    {
        public string TitleId;
    }
}

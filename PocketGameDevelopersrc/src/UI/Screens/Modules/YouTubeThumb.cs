/*
 * Builds a YouTube thumbnail image address from a video link by taking the id after "?v=". For
 * example, "watch?v=abc?t=5" yields "abc" and ends in "/vi/abc/mqdefault.jpg". Returns "" when
 * "?v=" is absent.
 */
using System;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public static class YouTubeThumb
    {
        public static string GetYoutubeImageURL(string videoUrl)
        {
            var location = videoUrl.IndexOf("?v=", StringComparison.InvariantCulture);
            if (location != -1)
            {
                var result = videoUrl.Substring(
                    videoUrl.IndexOf("?v=", StringComparison.InvariantCulture) + 3);
                var end = result.IndexOf("?", StringComparison.InvariantCulture);
                // Without a later "?", the id runs to the end of the string.
                result = result.Substring(0, end == -1 ? result.Length : end);
                return "https://img.youtube.com/vi/" + result + "/mqdefault.jpg";
            }
            return "";
        }
    }
}

/*
 * Posts data to a webhook URL over HTTP: a text message as a form field named content through
 * WebClient, and an image as a multipart upload through HttpClient.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;

namespace PocketGameDeveloper.src.UI.Screens.Modules.Stats
{
    public static class DiscordWebhookController
    {
        public static void SendDiscordWebhook(
            string URL, string profilepic, string username, string message)
        {
            NameValueCollection discordValues = new NameValueCollection
            {
                { "content", message }
            };
            WebClient client = new WebClient();
            // UploadValues is synchronous, so the caller waits for the response.
            client.UploadValues(URL, discordValues);
        }

        public static void SendDiscordImageHook(string URL, byte[] file_bytes)
        {
            using (var client = new HttpClient())
            {
                var requestContent = new MultipartFormDataContent();
                requestContent.Add(new ByteArrayContent(file_bytes, 0, file_bytes.Length),
                    "Image", ".png");

                // Wait makes the upload synchronous, so the caller stays blocked until the POST
                // finishes.
                client.PostAsync(URL, requestContent).Wait();
                client.Dispose();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// PlayFab transport plug-in with its own timeout, so a request that hangs fails after that
    /// time instead of holding the login lock. Requests go out as JSON without null fields; the
    /// answer is the body as text whatever the HTTP status, and the SDK reads errors out of it.
    /// When no answer comes the result is a PlayFabError (408 for the timeout, 503 otherwise).
    /// </summary>
    public class StrayPlayfabHTTP : ITransportPlugin
    {
        static readonly JsonSerializerSettings requestSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        HttpClient client;
        TimeSpan timeout;

        public StrayPlayfabHTTP(TimeSpan timeout)
        {
            this.timeout = timeout;

            // One client for every request; its timeout covers each whole request.
            client = new HttpClient();
            client.Timeout = timeout;
        }

        public async Task<object> DoPost(string fullPath, object request, Dictionary<string, string> headers)
        {
            try
            {
                var message = new HttpRequestMessage(HttpMethod.Post, fullPath)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(request, requestSettings), Encoding.UTF8, "application/json")
                };

                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using (HttpResponseMessage response = await client.SendAsync(message))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (TaskCanceledException)
            {
                return new PlayFabError()
                {
                    HttpCode = 408,
                    HttpStatus = "RequestTimeout",
                    Error = PlayFabErrorCode.ConnectionError,
                    ErrorMessage = string.Format("No answer from {0} within {1} seconds", fullPath, timeout.TotalSeconds)
                };
            }
            catch (Exception e)
            {
                return new PlayFabError()
                {
                    HttpCode = 503,
                    HttpStatus = "ServiceUnavailable",
                    Error = PlayFabErrorCode.ConnectionError,
                    ErrorMessage = string.Format("Request to {0} failed: {1}", fullPath, e.Message)
                };
            }
        }
    }
}

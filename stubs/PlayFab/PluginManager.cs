// Stand-in for the PlayFab SDK's plug-in point: PluginManager.SetPlugin with the transport
// contract, through which every API call is posted (the project plugs in StrayPlayfabHTTP).
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace PlayFab
{
    public interface IPlayFabPlugin
    {
    }

    /// <summary>
    /// Posts one API request. fullPath is the whole URL; request is the request object, to be
    /// sent as JSON; headers carry the session. The answer is the response body (a JSON string,
    /// whatever the HTTP status), or a PlayFabError when no answer came.
    /// </summary>
    public interface ITransportPlugin : IPlayFabPlugin
    {
        Task<object> DoPost(string fullPath, object request, Dictionary<string, string> headers);
    }

    public enum PluginContract
    {
        PlayFab_Transport,
    }

    public static class PluginManager
    {
        static readonly object gate = new object();
        static readonly Dictionary<(PluginContract, string), IPlayFabPlugin> plugins = new Dictionary<(PluginContract, string), IPlayFabPlugin>();

        public static void SetPlugin(IPlayFabPlugin plugin, PluginContract contract, string instanceName = "")
        {
            lock (gate)
            {
                plugins[(contract, instanceName ?? string.Empty)] = plugin;
            }
        }

        /// <summary>
        /// The transport set under the default instance name, or a plain HTTP one.
        /// </summary>
        internal static ITransportPlugin GetTransport()
        {
            lock (gate)
            {
                if (plugins.TryGetValue((PluginContract.PlayFab_Transport, string.Empty), out IPlayFabPlugin plugin) && plugin is ITransportPlugin transport)
                {
                    return transport;
                }

                if (plugins.ContainsKey((PluginContract.PlayFab_Transport, "default")) == false)
                {
                    plugins[(PluginContract.PlayFab_Transport, "default")] = new DefaultTransport();
                }

                return (ITransportPlugin)plugins[(PluginContract.PlayFab_Transport, "default")];
            }
        }

        class DefaultTransport : ITransportPlugin
        {
            readonly HttpClient client = new HttpClient();

            public async Task<object> DoPost(string fullPath, object request, Dictionary<string, string> headers)
            {
                try
                {
                    var message = new HttpRequestMessage(HttpMethod.Post, fullPath)
                    {
                        Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
                    };
                    foreach (var header in headers)
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }

                    using (var response = await client.SendAsync(message))
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception e)
                {
                    return new PlayFabError() { HttpCode = 503, HttpStatus = "ServiceUnavailable", Error = PlayFabErrorCode.ConnectionError, ErrorMessage = e.Message };
                }
            }
        }
    }
}

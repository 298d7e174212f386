using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelvaTec.Domain;
using VelvaTec.Domain.Responses;

namespace VelvaTec.Mobile.Shared
{
    /// <summary>
    /// The one HttpClient that every service shares, carrying the signed-in user's bearer token, and
    /// JSON helpers that hand every failure back as a response with Error set instead of throwing.
    /// </summary>
    public class WebApi
    {
        /// <summary>
        /// The back end's address when VELVATEC_API_URL is not set.
        /// </summary>
        public const string DefaultBaseAddress = "https://portal.example/api/";
        private const string Tag = nameof(WebApi);
        private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static WebApi Instance { get; } = new WebApi();

        /// <summary>
        /// The back end's base address, ending in a slash; read from VELVATEC_API_URL on each call.
        /// </summary>
        public static string BaseAddress
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("VELVATEC_API_URL");
                if (string.IsNullOrWhiteSpace(url))
                {
                    url = DefaultBaseAddress;
                }
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>
        /// Puts "Authorization: Bearer &lt;token&gt;" on the shared client, or removes it for a null token.
        /// </summary>
        public void UpdateHttpClient(AuthorizationToken token)
        {
            _client.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token?.Token)
                ? null
                : new AuthenticationHeaderValue("Bearer", token.Token);
        }

        public Task<T> GetAsync<T>(string path, IMobileLogger logger = null) where T : BaseResponse, new()
        {
            return SendAsync<T>(HttpMethod.Get, path, null, logger);
        }

        public Task<T> PostAsync<T>(string path, object body, IMobileLogger logger = null) where T : BaseResponse, new()
        {
            return SendAsync<T>(HttpMethod.Post, path, body, logger);
        }

        public Task<T> PutAsync<T>(string path, object body, IMobileLogger logger = null) where T : BaseResponse, new()
        {
            return SendAsync<T>(HttpMethod.Put, path, body, logger);
        }

        /// <summary>
        /// Sends to path under BaseAddress. An error status keeps the server's body when it has a
        /// UserMessage, so fields such as AgentExists come through.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, IMobileLogger logger)
            where T : BaseResponse, new()
        {
            string message;
            T result = null;
            try
            {
                using (var request = new HttpRequestMessage(method, new Uri(new Uri(BaseAddress), path)))
                {
                    if (body != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    }
                    using (var response = await _client.SendAsync(request).ConfigureAwait(false))
                    {
                        result = Read<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        if (response.IsSuccessStatusCode && result != null)
                        {
                            return result;
                        }
                        message = !string.IsNullOrEmpty(result?.UserMessage) ? result.UserMessage
                            : response.IsSuccessStatusCode ? "The server's reply could not be read"
                            : $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}";
                        logger?.Error($"{method} {path}: {message}", Tag);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                message = "The server did not answer in time";
                logger?.Error($"{method} {path}: {message}", ex, Tag);
            }
            catch (Exception ex)
            {
                message = "Unable to reach the server: " + ex.Message;
                logger?.Error($"{method} {path}: {message}", ex, Tag);
            }
            result = result ?? new T();
            result.Error = true;
            result.UserMessage = message;
            return result;
        }

        private static T Read<T>(string text) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VelvaTec.Domain.Models.GoogleGeocodingResponse;

namespace VelvaTec.Mobile.Shared.Services
{
    /// <summary>
    /// Google's reverse geocoding at VELVATEC_GEOCODING_URL (read on each call). It has its own
    /// HttpClient, so the app's bearer token never goes to Google.
    /// </summary>
    public class GeocodingService : IGeocodingService
    {
        public const string DefaultAddress = "https://maps.googleapis.com/maps/api/geocode/json";
        private const string Tag = nameof(GeocodingService);
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly IMobileLogger _logger;

        public GeocodingService(IMobileLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The first result's street, city, state, zip and formatted address; null when Google finds
        /// nothing. Throws when Google refuses or cannot be reached, so that a caller can tell a
        /// failure from a place with no address.
        /// </summary>
        public async Task<Address> ReverseGeocodeAsync(string apiKey, double latitude, double longitude)
        {
            var address = Environment.GetEnvironmentVariable("VELVATEC_GEOCODING_URL");
            if (string.IsNullOrWhiteSpace(address))
            {
                address = DefaultAddress;
            }
            var url = address + (address.Contains("?") ? "&" : "?") + "latlng="
                + latitude.ToString("R", CultureInfo.InvariantCulture) + ","
                + longitude.ToString("R", CultureInfo.InvariantCulture) + "&key=" + Uri.EscapeDataString(apiKey ?? "");
            try
            {
                var json = JObject.Parse(await _client.GetStringAsync(url).ConfigureAwait(false));
                var status = (string)json["status"];
                var first = json["results"]?.FirstOrDefault();
                if (status != "OK" || first == null)
                {
                    var message = $"Reverse geocoding answered {status} {json["error_message"]}";
                    if (status == "ZERO_RESULTS")
                    {
                        _logger?.Info(message, Tag);
                        return null;
                    }
                    throw new HttpRequestException(message);
                }
                string Part(string type, string name = "long_name") => (string)first["address_components"]?
                    .FirstOrDefault(c => c["types"]?.Any(t => (string)t == type) == true)?[name];
                return new Address
                {
                    Address1 = string.Join(" ", new[] { Part("street_number"), Part("route") }.Where(s => !string.IsNullOrEmpty(s))),
                    City = Part("locality"),
                    State = Part("administrative_area_level_1", "short_name"),
                    Zip = Part("postal_code"),
                    FormattedAddress = (string)first["formatted_address"]
                };
            }
            catch (Exception ex)
            {
                _logger?.Error("Reverse geocoding failed: " + ex.Message, ex, Tag);
                throw;
            }
        }
    }
}

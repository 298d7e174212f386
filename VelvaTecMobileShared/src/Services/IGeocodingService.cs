/*
 * Declares reverse geocoding: a caller-supplied API key plus latitude and longitude yield an
 * address from the Google geocoding response model.
 */
using VelvaTec.Domain.Models;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface IGeocodingService
    {
        Task<VelvaTec.Domain.Models.GoogleGeocodingResponse.Address> ReverseGeocodeAsync(string apiKey, double latitude, double longitude);
    }
}

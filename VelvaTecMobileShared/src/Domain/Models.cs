namespace VelvaTec.Domain.Models
{
    public class LoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A check-in of an agent (AgentId) or of a client (ClientId) at a place.
    /// </summary>
    public class CheckInModel
    {
        public long AgentId { get; set; }
        public long ClientId { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longtiude { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }
}

namespace VelvaTec.Domain.Models.GoogleGeocodingResponse
{
    /// <summary>
    /// The parts of Google's first reverse-geocoding result that the app uses.
    /// </summary>
    public class Address
    {
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string FormattedAddress { get; set; }
    }
}

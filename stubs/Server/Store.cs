// Stand-in for the back end's data: brokers, users and contacts seeded from data.json, kept in
// memory with the check-ins. Tokens are signed with the file's secret, so they outlive a restart.
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using VelvaTec.Domain;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;

namespace VelvaTec.Server
{
    /// <summary>
    /// The user ("Agent" or "Client", id) a token is signed for, and its expiry.
    /// </summary>
    public record Session(string Role, long Id, DateTime Expires);
    public record TokenCheck(string UserId, string Token);
    public record Contact(long Id, string Role, long OwnerId, string Name, string PhoneNumber);
    public record Place(double Lat, double Lng, string Number, string Street, string City, string State, string StateName, string Zip);

    /// <summary>
    /// An agent (with BrokerId) or a client (with AgentId), and its sign-in.
    /// </summary>
    public class User : AgentDTO
    {
        public long AgentId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public record Store(string Secret, List<BrokerDTO> Brokers, List<User> Agents, List<User> Clients, List<Contact> Contacts, List<Place> Places)
    {
        private readonly object _lock = new object();
        private readonly List<CheckInModel> _checkIns = new List<CheckInModel>();

        public static Store Load(string path) => JsonSerializer.Deserialize<Store>(File.ReadAllText(path), JsonSerializerOptions.Web);

        public static IResult Fail(int status, string message) =>
            Results.Json(new BaseResponse { Error = true, UserMessage = message }, statusCode: status);

        private static IResult Done(string message) => Results.Json(new BaseResponse { UserMessage = message });

        private static bool Own(Session me, string role, long id) => me.Role.Equals(role, StringComparison.OrdinalIgnoreCase) && me.Id == id;

        private static AgentDTO ToAgent(User u) => new AgentDTO { Id = u.Id, BrokerId = u.BrokerId, FirstName = u.FirstName,
            LastName = u.LastName, Email = u.Email, PhoneNumber = u.PhoneNumber };

        public IResult Login(LoginModel m)
        {
            bool Named(User u) => u.UserName.Equals(m.Username?.Trim(), StringComparison.OrdinalIgnoreCase);
            var agent = Agents.FirstOrDefault(Named);
            var user = agent ?? Clients.FirstOrDefault(Named);
            if (user?.Password != m.Password || user == null)
            {
                return Results.Json(new LoginResponse { Error = true, UserMessage = "Bad login", AgentExists = user != null }, statusCode: 401);
            }
            var role = agent != null ? "Agent" : "Client";
            var expires = DateTime.UtcNow.AddHours(8);
            lock (_lock)
            {
                var owner = agent ?? Agents.First(a => a.Id == user.AgentId);
                return Results.Json(new LoginResponse { UserMessage = "Signed in", UserLogin = new UserLoginDTO
                {
                    Agent = agent != null ? ToAgent(agent) : null,
                    Client = agent == null ? new ClientDTO { Id = user.Id, FirstName = user.FirstName, LastName = user.LastName,
                        Email = user.Email, PhoneNumber = user.PhoneNumber, Agent = ToAgent(owner) } : null,
                    Broker = Brokers.First(b => b.Id == owner.BrokerId),
                    Contacts = OwnContacts(role, user.Id),
                    Token = new AuthorizationToken { Token = Issue($"{role}:{user.Id}:{expires.Ticks}"), Expires = expires }
                } });
            }
        }

        public IResult Validate(TokenCheck c)
        {
            var s = Read(c.Token);
            return s == null ? Fail(401, "Invalid token")
                : s.Expires <= DateTime.UtcNow ? Fail(401, "Session expired, please log in again")
                : s.Id.ToString() != c.UserId ? Fail(403, "Token does not belong to this user")
                : Done("Token is valid");
        }

        /// <summary>
        /// A token is base64url("role:id:expiryTicks") + "." + base64url(its HMAC-SHA256).
        /// </summary>
        private string Issue(string payload)
        {
            var bytes = Encoding.UTF8.GetBytes(payload);
            return Base64Url.EncodeToString(bytes) + "." + Base64Url.EncodeToString(Sign(bytes));
        }

        private byte[] Sign(byte[] payload) => HMACSHA256.HashData(Encoding.UTF8.GetBytes(Secret), payload);

        /// <summary>
        /// The session of a well-signed token, expired or not; null for any other text.
        /// </summary>
        public Session Read(string token)
        {
            try
            {
                var parts = token.Split('.');
                var payload = Base64Url.DecodeFromChars(parts[0]);
                var f = Encoding.UTF8.GetString(payload).Split(':');
                return parts.Length == 2 && CryptographicOperations.FixedTimeEquals(Sign(payload), Base64Url.DecodeFromChars(parts[1]))
                    ? new Session(f[0], long.Parse(f[1]), new DateTime(long.Parse(f[2]), DateTimeKind.Utc)) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IResult CheckIn(Session me, string role, long id, CheckInModel m)
        {
            if (!Own(me, role, id))
            {
                return Fail(403, "You can only check yourself in");
            }
            lock (_lock)
            {
                _checkIns.Add(m);
            }
            return Done($"Checked in at {m.Address1}, {m.City}");
        }

        public IResult Profile(Session me, string role, AgentDTO d)
        {
            if (!Own(me, role, d.Id))
            {
                return Fail(403, "You can only update your own profile");
            }
            if (string.IsNullOrWhiteSpace(d.FirstName))
            {
                return Fail(400, "First name is required");
            }
            lock (_lock)
            {
                var u = (role == "Agent" ? Agents : Clients).First(x => x.Id == d.Id);
                (u.FirstName, u.LastName, u.Email, u.PhoneNumber) = (d.FirstName.Trim(), d.LastName, d.Email, d.PhoneNumber);
            }
            return Done("Profile updated");
        }

        public IResult ListContacts(Session me, string role, long id)
        {
            lock (_lock)
            {
                return Own(me, role, id) ? Results.Json(new ContactListResponse { Contacts = OwnContacts(me.Role, id) })
                    : Fail(403, "You can only see your own contacts");
            }
        }

        public IResult SaveContact(Session me, string role, long id, EmergencyContactDTO d)
        {
            if (!Own(me, role, id))
            {
                return Fail(403, "You can only change your own contacts");
            }
            if (string.IsNullOrWhiteSpace(d.Name) || string.IsNullOrWhiteSpace(d.PhoneNumber))
            {
                return Fail(400, "A contact needs a name and a phone number");
            }
            lock (_lock)
            {
                var c = new Contact(Contacts.Select(x => x.Id).DefaultIfEmpty().Max() + 1, me.Role, id, d.Name.Trim(), d.PhoneNumber.Trim());
                Contacts.Add(c);
                return Results.Json(new SaveContactResponse { UserMessage = "Contact saved", Contact = OwnContacts(me.Role, id).Last() });
            }
        }

        private List<EmergencyContactDTO> OwnContacts(string role, long id) => Contacts.Where(c => c.Role == role && c.OwnerId == id)
            .Select(c => new EmergencyContactDTO { Id = c.Id, Name = c.Name, PhoneNumber = c.PhoneNumber }).ToList();

        /// <summary>
        /// Google's reverse geocoding: the nearest place within 250 m, else ZERO_RESULTS.
        /// </summary>
        public IResult Geocode(string latlng, string key)
        {
            var ll = (latlng ?? "").Split(',')
                .Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
            var bad = ll.Length != 2 || ll.Any(double.IsNaN);
            var p = bad ? null : Places.MinBy(x => Distance(ll, x));
            // Any non-empty key passes here, whereas Google answers REQUEST_DENIED for a key it
            // does not accept. A point more than 250 m from every listed place gives ZERO_RESULTS,
            // where Google would usually still name an address.
            var status = string.IsNullOrEmpty(key) ? "REQUEST_DENIED" : bad ? "INVALID_REQUEST" : Distance(ll, p) > 250 ? "ZERO_RESULTS" : "OK";
            if (status != "OK")
            {
                return Results.Json(new { status, results = Array.Empty<object>() });
            }
            object Part(string name, string shortName, params string[] types) => new { long_name = name, short_name = shortName, types };
            // Only the single nearest place comes back, always in the United States, with just
            // formatted_address and address_components. Google usually returns several results for
            // a point, from street address up to country, and each also carries fields such as
            // geometry, place_id and types.
            return Results.Json(new { status, results = new[] { new
            {
                formatted_address = $"{p.Number} {p.Street}, {p.City}, {p.State} {p.Zip}, USA",
                address_components = new[] { Part(p.Number, p.Number, "street_number"), Part(p.Street, p.Street, "route"),
                    Part(p.City, p.City, "locality", "political"), Part(p.StateName, p.State, "administrative_area_level_1", "political"),
                    Part(p.Zip, p.Zip, "postal_code"), Part("United States", "US", "country", "political") }
            } } });
        }

        /// <summary>
        /// Great-circle distance in metres (haversine) from lat-lng ll to p.
        /// </summary>
        private static double Distance(double[] ll, Place p)
        {
            double Hav(double d) => Math.Pow(Math.Sin(d * Math.PI / 360), 2);
            var a = Hav(p.Lat - ll[0]) + Math.Cos(ll[0] * Math.PI / 180) * Math.Cos(p.Lat * Math.PI / 180) * Hav(p.Lng - ll[1]);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }
    }
}

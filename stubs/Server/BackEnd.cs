// Stand-in for the app's back end (under /api) and for Google's reverse geocoding
// (/maps/api/geocode/json): an ASP.NET Core minimal API over Store, which works from data.json.
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;

namespace VelvaTec.Server
{
    public static class BackEnd
    {
        /// <summary>
        /// Starts the server quietly in the background on url (port 0 picks a free one) and returns
        /// the bound base address, e.g. "http://127.0.0.1:41234".
        /// </summary>
        public static string Start(string url)
        {
            var app = Build(new[] { "--urls", url }, false);
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First().TrimEnd('/');
        }

        public static WebApplication Build(string[] args, bool log)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (!log)
            {
                builder.Logging.ClearProviders();
            }
            var app = builder.Build();
            var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            var api = app.MapGroup("/api");
            api.MapPost("auth/login", (LoginModel m) => store.Login(m));
            api.MapPost("auth/validate", (TokenCheck c) => store.Validate(c));
            // Every other call needs "Authorization: Bearer <token>"; the token's user goes in Items.
            var user = api.MapGroup("").AddEndpointFilter(async (c, next) =>
            {
                var header = c.HttpContext.Request.Headers.Authorization.ToString();
                var session = header.StartsWith("Bearer ") ? store.Read(header.Substring(7)) : null;
                if (session == null || session.Expires <= DateTime.UtcNow)
                {
                    return Store.Fail(401, "Session expired, please log in again");
                }
                c.HttpContext.Items["me"] = session;
                return await next(c);
            });
            foreach (var role in new[] { "Agent", "Client" })
            {
                // A ClientDTO binds as an AgentDTO: the profile fields are the same.
                var path = role.ToLowerInvariant() + "s/";
                user.MapPost(path + "checkin", (CheckInModel m, HttpContext c) =>
                    store.CheckIn(Me(c), role, role == "Agent" ? m.AgentId : m.ClientId, m));
                user.MapPut(path + "profile", (AgentDTO d, HttpContext c) => store.Profile(Me(c), role, d));
            }
            user.MapGet("contacts/{role}/{id:long}", (string role, long id, HttpContext c) => store.ListContacts(Me(c), role, id));
            user.MapPost("contacts/{role}/{id:long}", (string role, long id, EmergencyContactDTO d, HttpContext c) =>
                store.SaveContact(Me(c), role, id, d));
            app.MapGet("/maps/api/geocode/json", (string latlng = null, string key = null) => store.Geocode(latlng, key));
            return app;
        }

        private static Session Me(HttpContext c) => (Session)c.Items["me"];
    }

    public static class Program
    {
        /// <summary>
        /// Standalone: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
        /// </summary>
        public static Task Main(string[] args) => BackEnd.Build(args, true).RunAsync();
    }
}

using System;

namespace VelvaTec.Domain
{
    /// <summary>
    /// Bearer token issued at login; it is of no use once its expiry has passed.
    /// </summary>
    public class AuthorizationToken
    {
        public string Token { get; set; }
        public DateTime Expires { get; set; }
        public bool Expired => DateTime.UtcNow >= Expires;
    }
}

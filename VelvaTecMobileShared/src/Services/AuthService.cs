using System.Collections.Generic;
using System.Threading.Tasks;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;

namespace VelvaTec.Mobile.Shared.Services
{
    /// <summary>
    /// Signs in against the back end and, on success, fills the cache with the session.
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly ICache _cache;
        private readonly IMobileLogger _logger;

        public AuthService(ICache cache, IMobileLogger logger)
        {
            _cache = cache;
            _logger = logger;
        }

        /// <summary>
        /// A failed login leaves the cache as it was. On success the cache takes the token (its
        /// setter puts it on the shared HttpClient), exactly one of Agent or Client, the broker and
        /// the contacts.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(LoginModel model)
        {
            var response = await WebApi.Instance.PostAsync<LoginResponse>("auth/login", model, _logger).ConfigureAwait(false);
            if (!response.Error)
            {
                var login = response.UserLogin;
                _cache.AuthToken = login.Token;
                _cache.Agent = login.Agent;
                _cache.Client = login.Client;
                _cache.Broker = login.Broker;
                _cache.Contacts = login.Contacts ?? new List<EmergencyContactDTO>();
            }
            return response;
        }

        public Task<BaseResponse> ValidateTokenAsync(string userId, string token)
        {
            return WebApi.Instance.PostAsync<BaseResponse>("auth/validate", new { UserId = userId, Token = token }, _logger);
        }
    }
}

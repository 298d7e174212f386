/*
 * Supplies the client's side of the profile screen. The base fragment fills its fields from
 * Profile and, on Save, calls SaveAsync, which PUTs the edited client through ClientService and
 * assigns the cache again only on success.
 */
using System.Threading.Tasks;
using VelvaTec.Domain.Responses;
using VelvaTec.Mobile.Shared.Services;

namespace VelvaTec.Droid.Fragments
{
    public class ClientProfileFragment : ProfileFragment
    {
        private readonly IClientService _clientService = new ClientService(AndroidLogger.Create(nameof(ClientService)));

        public static ClientProfileFragment NewInstance()
        {
            return new ClientProfileFragment();
        }

        protected override string[] Profile
        {
            get
            {
                var client = Cache.Instance.Client;
                // These are first name, last name and email, in the order the base fragment reads
                // as indices 0, 1 and 2.
                return new[] { client.FirstName, client.LastName, client.Email };
            }
        }

        protected override async Task<BaseResponse> SaveAsync(string firstName, string lastName, string email)
        {
            var client = Cache.Instance.Client;
            client.FirstName = firstName;
            client.LastName = lastName;
            client.Email = email;
            var response = await _clientService.UpdateProfileAsync(client);
            // On an error the cache is not assigned again; the base fragment shows the response
            // either way.
            if (!response.Error)
            {
                Cache.Instance.Client = client;
            }
            return response;
        }
    }
}

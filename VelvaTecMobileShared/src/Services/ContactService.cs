/*
 * Builds one path per owner and uses it both to POST a new contact and to GET the owner's list,
 * going through the shared WebApi.
 */
using System;
using System.Threading.Tasks;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Responses;

namespace VelvaTec.Mobile.Shared.Services
{
    /// <summary>
    /// Emergency contacts of the user named by role ("Agent" or "Client") and id.
    /// </summary>
    public class ContactService : IContactService
    {
        private readonly IMobileLogger _logger;

        public ContactService(IMobileLogger logger)
        {
            _logger = logger;
        }

        public Task<SaveContactResponse> SaveAsync(EmergencyContactDTO contact, string role, long id)
        {
            return WebApi.Instance.PostAsync<SaveContactResponse>(Path(role, id), contact, _logger);
        }

        public Task<ContactListResponse> GetAllAsync(string role, long id)
        {
            return WebApi.Instance.GetAsync<ContactListResponse>(Path(role, id), _logger);
        }

        private static string Path(string role, long id)
        {
            // The role is escaped as a single path segment: "Agent" with 42 gives
            // "contacts/Agent/42", "a b" becomes "a%20b", and a null role leaves an empty segment,
            // "contacts//42".
            return $"contacts/{Uri.EscapeDataString(role ?? "")}/{id}";
        }
    }
}

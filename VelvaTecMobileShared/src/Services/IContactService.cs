/*
 * Declares saving one emergency contact and listing all of them; both calls identify the owner by
 * a role string plus a numeric id.
 */
using VelvaTec.Domain;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Responses;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface IContactService
    {
        Task<SaveContactResponse> SaveAsync(EmergencyContactDTO contact, string role, long id);
        Task<ContactListResponse> GetAllAsync(string role, long id);
    }
}

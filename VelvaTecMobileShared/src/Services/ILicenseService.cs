/*
 * Declares one asynchronous activation call taking a role, a user id and an activation code.
 */
using VelvaTec.Domain.Responses;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface ILicenseService
    {
        Task<BaseResponse> ActivateAsync(string role, string userId, string activationCode);
    }
}

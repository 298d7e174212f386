/*
 * Declares asynchronous login from a LoginModel and validation of a token for a given user id.
 */
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface IAuthService
    {
        Task<LoginResponse> LoginAsync(LoginModel model);
        Task<BaseResponse> ValidateTokenAsync(string userId, string token);
    }
}

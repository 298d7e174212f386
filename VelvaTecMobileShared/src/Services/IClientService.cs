/*
 * Declares the client counterpart of IAgentService: a profile update from a ClientDTO and a
 * check-in, each returning a BaseResponse.
 */
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface IClientService
    {
        Task<BaseResponse> UpdateProfileAsync(ClientDTO dto);
        Task<BaseResponse> CheckInAsync(CheckInModel model);
    }
}

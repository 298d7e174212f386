/*
 * Declares the agent calls: a profile update from an AgentDTO and a check-in, both asynchronously
 * returning a BaseResponse.
 */
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface IAgentService
    {
        Task<BaseResponse> UpdateProfileAsync(AgentDTO dto);
        Task<BaseResponse> CheckInAsync(CheckInModel model);
    }
}

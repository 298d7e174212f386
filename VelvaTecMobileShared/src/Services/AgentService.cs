/*
 * Sends an agent's profile (PUT) and check-ins (POST) to paths under WebApi's base address;
 * failures come back as responses with Error set rather than as exceptions.
 */
using System.Threading.Tasks;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;

namespace VelvaTec.Mobile.Shared.Services
{
    public class AgentService : IAgentService
    {
        /// <summary>
        /// Handed to WebApi, which logs each failed call through it.
        /// </summary>
        private readonly IMobileLogger _logger;

        public AgentService(IMobileLogger logger)
        {
            _logger = logger;
        }

        public Task<BaseResponse> UpdateProfileAsync(AgentDTO dto)
        {
            return WebApi.Instance.PutAsync<BaseResponse>("agents/profile", dto, _logger);
        }

        public Task<BaseResponse> CheckInAsync(CheckInModel model)
        {
            return WebApi.Instance.PostAsync<BaseResponse>("agents/checkin", model, _logger);
        }
    }
}

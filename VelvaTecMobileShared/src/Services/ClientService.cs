/*
 * Sends a client's profile (PUT clients/profile) and check-ins (POST clients/checkin) through the
 * shared WebApi, which turns failures into responses with Error set instead of throwing.
 */
using System.Threading.Tasks;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Responses;

namespace VelvaTec.Mobile.Shared.Services
{
    public class ClientService : IClientService
    {
        /// <summary>
        /// Handed to WebApi so that each failed call is logged under WebApi's tag.
        /// </summary>
        private readonly IMobileLogger _logger;

        public ClientService(IMobileLogger logger)
        {
            _logger = logger;
        }

        public Task<BaseResponse> UpdateProfileAsync(ClientDTO dto)
        {
            return WebApi.Instance.PutAsync<BaseResponse>("clients/profile", dto, _logger);
        }

        public Task<BaseResponse> CheckInAsync(CheckInModel model)
        {
            return WebApi.Instance.PostAsync<BaseResponse>("clients/checkin", model, _logger);
        }
    }
}

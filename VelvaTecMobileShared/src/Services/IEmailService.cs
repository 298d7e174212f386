/*
 * Extends ASP.NET Identity's message service with a send method taking a body, a subject and any
 * number of destinations.
 */
using Microsoft.AspNet.Identity;
using System.Threading.Tasks;

namespace VelvaTec.Mobile.Shared.Services
{
    public interface IEmailService : IIdentityMessageService
    {
        Task<bool> SendEmailAsync(string body, string subject, params string[] destinations);
    }
}

// Stand-in for Microsoft.AspNet.Identity.IIdentityMessageService (ASP.NET Identity 2), which
// IEmailService extends. NuGet serves no package of it here, and nothing in the project calls its
// members, so only the interface's name is needed: it is empty.
namespace Microsoft.AspNet.Identity
{
    public interface IIdentityMessageService
    {
    }
}

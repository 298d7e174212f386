/*
 * Supplies the agent's side of the profile screen. The base fragment fills its fields from Profile
 * and, on Save, calls SaveAsync, which sends the edited agent through AgentService and assigns the
 * cache again only on success.
 */
using System.Threading.Tasks;
using VelvaTec.Domain.Responses;
using VelvaTec.Mobile.Shared.Services;

namespace VelvaTec.Droid.Fragments
{
    public class AgentProfileFragment : ProfileFragment
    {
        private readonly IAgentService _agentService = new AgentService(AndroidLogger.Create(nameof(AgentService)));

        public static AgentProfileFragment NewInstance()
        {
            return new AgentProfileFragment();
        }

        protected override string[] Profile
        {
            get
            {
                var agent = Cache.Instance.Agent;
                // The order must stay first name, last name, email, since the base fragment reads
                // indices 0, 1 and 2.
                return new[] { agent.FirstName, agent.LastName, agent.Email };
            }
        }

        protected override async Task<BaseResponse> SaveAsync(string firstName, string lastName, string email)
        {
            var agent = Cache.Instance.Agent;
            agent.FirstName = firstName;
            agent.LastName = lastName;
            agent.Email = email;
            var response = await _agentService.UpdateProfileAsync(agent);
            // Only an error-free response puts the edited agent back in the cache.
            if (!response.Error)
            {
                Cache.Instance.Agent = agent;
            }
            return response;
        }
    }
}

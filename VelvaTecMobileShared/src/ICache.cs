/*
 * Declares a shared cache contract for the session: auth token, agent, broker and client profiles,
 * emergency contacts, two status flags and a bool-returning Clear.
 */
using VelvaTec.Domain;
using VelvaTec.Domain.DTOs;
using System.Collections.Generic;

namespace VelvaTec.Mobile.Shared
{
    public interface ICache
    {
        AuthorizationToken AuthToken { get; set; }
        AgentDTO Agent { get; set; }
        BrokerDTO Broker { get; set; }
        ClientDTO Client { get; set; }
        List<EmergencyContactDTO> Contacts { get; set; }
        bool CheckedIn { get; set; }
        bool InitialPermissionsChecked { get; set; }

        bool Clear();
    }
}

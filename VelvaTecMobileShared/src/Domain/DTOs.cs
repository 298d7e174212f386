using System.Collections.Generic;

namespace VelvaTec.Domain.DTOs
{
    public class BrokerDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string NavigationBarColor { get; set; }
    }

    public class AgentDTO
    {
        public long Id { get; set; }
        public long BrokerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class ClientDTO
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// The agent who looks after this client.
        /// </summary>
        public AgentDTO Agent { get; set; }
    }

    public class EmergencyContactDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// What a successful login hands the device: exactly one of Agent or Client, the broker, the
    /// user's emergency contacts and the token.
    /// </summary>
    public class UserLoginDTO
    {
        public AgentDTO Agent { get; set; }
        public ClientDTO Client { get; set; }
        public BrokerDTO Broker { get; set; }
        public List<EmergencyContactDTO> Contacts { get; set; }
        public AuthorizationToken Token { get; set; }
    }
}

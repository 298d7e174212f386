using System.Collections.Generic;
using VelvaTec.Domain.DTOs;

namespace VelvaTec.Domain.Responses
{
    /// <summary>
    /// Outcome of a call: Error is set on failure and UserMessage says why, or what was done.
    /// </summary>
    public class BaseResponse
    {
        public bool Error { get; set; }
        public string UserMessage { get; set; }
    }

    public class LoginResponse : BaseResponse
    {
        public UserLoginDTO UserLogin { get; set; }
        /// <summary>
        /// On a "Bad login", whether the user name is known.
        /// </summary>
        public bool AgentExists { get; set; }
    }

    public class SaveContactResponse : BaseResponse
    {
        public EmergencyContactDTO Contact { get; set; }
    }

    public class ContactListResponse : BaseResponse
    {
        public List<EmergencyContactDTO> Contacts { get; set; }
    }
}

/*
 * Declares one synchronous Notify call taking a location and a contact list and returning an int.
 */
using VelvaTec.Domain.DTOs;
using System.Collections.Generic;

namespace VelvaTec.Mobile.Shared.Services
{
	public interface IEmergencyService
	{
		int Notify(string location, List<EmergencyContactDTO> contacts);
	}
}

namespace VelvaTec.Mobile.Shared.Services
{
    /// <summary>
    /// Created by the home activities and otherwise unused: the alert goes out through the SMS app.
    /// </summary>
    public class EmergencyService
    {
    }
}

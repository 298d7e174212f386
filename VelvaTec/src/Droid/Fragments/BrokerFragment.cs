/*
 * Shows a broker's name, email, phone and address from the BrokerDTO handed to NewInstance,
 * filling the fragment_broker layout each time the view is created.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.DTOs;
using Fragment = Android.Support.V4.App.Fragment;

namespace VelvaTec.Droid.Fragments
{
    /// <summary>
    /// The agent's Home and the client's Broker Info: the broker and how to reach it.
    /// </summary>
    public class BrokerFragment : Fragment
    {
        private BrokerDTO _broker;

        public static BrokerFragment NewInstance(BrokerDTO broker)
        {
            // This is the only place _broker is set, and OnCreateView dereferences it, so a
            // non-null broker is required.
            return new BrokerFragment { _broker = broker };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_broker, container, false);
            view.FindViewById<TextView>(Resource.Id.brokerName).Text = _broker.Name;
            view.FindViewById<TextView>(Resource.Id.brokerEmail).Text = _broker.Email;
            view.FindViewById<TextView>(Resource.Id.brokerPhone).Text = _broker.PhoneNumber;
            // The address is shown as one string, exactly as the DTO carries it.
            view.FindViewById<TextView>(Resource.Id.brokerAddress).Text = _broker.Address;
            return view;
        }
    }
}

/*
 * Shows one agent's name, email and phone from the AgentDTO handed to NewInstance, filling the
 * fragment_agent layout each time the view is created.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.DTOs;
using Fragment = Android.Support.V4.App.Fragment;

namespace VelvaTec.Droid.Fragments
{
    /// <summary>
    /// The client's Home: the agent who looks after the client.
    /// </summary>
    public class AgentFragment : Fragment
    {
        private AgentDTO _agent;

        public static AgentFragment NewInstance(AgentDTO agent)
        {
            // This is the only place _agent is set, and OnCreateView dereferences it, so the
            // fragment needs a non-null agent from here.
            return new AgentFragment { _agent = agent };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_agent, container, false);
            // String concatenation turns a null part into an empty one: FirstName "Ann" with
            // LastName null gives "Ann ".
            view.FindViewById<TextView>(Resource.Id.agentName).Text = _agent.FirstName + " " + _agent.LastName;
            view.FindViewById<TextView>(Resource.Id.agentEmail).Text = _agent.Email;
            view.FindViewById<TextView>(Resource.Id.agentPhone).Text = _agent.PhoneNumber;
            return view;
        }
    }
}

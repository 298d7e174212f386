/*
 * Lists the signed-in user's emergency contacts and adds new ones. The Add button saves through
 * ContactService, then LoadContacts fetches the full list, caches it and writes it as text. Both
 * calls name the owner by Role and OwnerId, which are read from the cache at each call.
 */
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.DTOs;
using VelvaTec.Mobile.Shared.Services;
using Fragment = Android.Support.V4.App.Fragment;

namespace VelvaTec.Droid.Fragments
{
    /// <summary>
    /// The signed-in agent's or client's emergency contacts, as the server lists them, and a form
    /// to add one. The cache always holds the list shown, since the emergency sequence texts it.
    /// </summary>
    public class ContactsFragment : Fragment
    {
        private Context _context;
        private IContactService _contactService;
        private TextView _contactList;

        /// <summary>
        /// The context and the service are set here rather than passed as arguments, so the
        /// fragment must come from NewInstance.
        /// </summary>
        public static ContactsFragment NewInstance(Context context)
        {
            return new ContactsFragment
            {
                _context = context,
                _contactService = new ContactService(AndroidLogger.Create(nameof(ContactService)))
            };
        }

        /// <summary>
        /// Contacts are kept per role and id of whoever is signed in.
        /// </summary>
        private static string Role => Cache.Instance.Agent != null ? "Agent" : "Client";

        /// <summary>
        /// This is the agent's id when an agent is cached, else the client's; with neither cached,
        /// reading Client.Id throws.
        /// </summary>
        private static long OwnerId => Cache.Instance.Agent?.Id ?? Cache.Instance.Client.Id;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_contacts, container, false);
            // The list view is kept in a field before LoadContacts runs, since the load writes to
            // it after its await.
            _contactList = view.FindViewById<TextView>(Resource.Id.contactList);
            var name = view.FindViewById<EditText>(Resource.Id.contactName);
            var phoneNumber = view.FindViewById<EditText>(Resource.Id.contactPhone);
            view.FindViewById<Button>(Resource.Id.btnAddContact).Click += async (sender, args) =>
            {
                var response = await _contactService.SaveAsync(
                    new EmergencyContactDTO { Name = name.Text, PhoneNumber = phoneNumber.Text }, Role, OwnerId);
                _context.HideKeyboard(view);
                if (response.Error)
                {
                    DialogHelper.AlertDialog(_context, "Error", response.UserMessage, null, "Close");
                    return;
                }

                name.Text = "";
                phoneNumber.Text = "";
                // The list is reloaded rather than extended with response.Contact, so it matches
                // what the server holds.
                LoadContacts();
            };
            LoadContacts();
            return view;
        }

        private async void LoadContacts()
        {
            var response = await _contactService.GetAllAsync(Role, OwnerId);
            if (response.Error)
            {
                DialogHelper.AlertDialog(_context, "Error", response.UserMessage, null, "Close");
                return;
            }

            // A failed load returns above, so the cache keeps its previous list.
            Cache.Instance.Contacts = response.Contacts;
            // Contacts Ann/555 and Bob/777 give "Ann: 555\nBob: 777"; an empty list leaves the
            // view blank.
            _contactList.Text = string.Join("\n", response.Contacts.Select(c => c.Name + ": " + c.PhoneNumber));
        }
    }
}

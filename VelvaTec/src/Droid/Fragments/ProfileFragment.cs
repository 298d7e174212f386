using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.Responses;
using Fragment = Android.Support.V4.App.Fragment;

namespace VelvaTec.Droid.Fragments
{
    /// <summary>
    /// The signed-in user's first name, last name and email, saved through the user's service;
    /// the agent and the client each fill it from their own cached DTO.
    /// </summary>
    public abstract class ProfileFragment : Fragment
    {
        /// <summary>
        /// First name, last name and email of the cached user.
        /// </summary>
        protected abstract string[] Profile { get; }

        /// <summary>
        /// Sends the edited profile; on success the cached user takes it.
        /// </summary>
        protected abstract Task<BaseResponse> SaveAsync(string firstName, string lastName, string email);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_profile, container, false);
            var firstName = view.FindViewById<EditText>(Resource.Id.profileFirstName);
            var lastName = view.FindViewById<EditText>(Resource.Id.profileLastName);
            var email = view.FindViewById<EditText>(Resource.Id.profileEmail);
            var profile = Profile;
            firstName.Text = profile[0];
            lastName.Text = profile[1];
            email.Text = profile[2];
            view.FindViewById<Button>(Resource.Id.btnSaveProfile).Click += async (sender, args) =>
            {
                var progress = Activity.ProgressDialog(null, "Saving...");
                var response = await SaveAsync(firstName.Text, lastName.Text, email.Text);
                progress.Dismiss();
                Activity.HideKeyboard(view);
                if (response.Error)
                {
                    DialogHelper.AlertDialog(Activity, "Error", response.UserMessage, null, "Close");
                }
                else
                {
                    Toast.MakeText(Activity, response.UserMessage, ToastLength.Long).Show();
                }
            };
            return view;
        }
    }
}

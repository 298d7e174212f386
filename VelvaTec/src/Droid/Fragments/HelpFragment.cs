using Android.OS;
using Android.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace VelvaTec.Droid.Fragments
{
    /// <summary>
    /// What the app's screens do; the text is the layout's string resource.
    /// </summary>
    public class HelpFragment : Fragment
    {
        public static HelpFragment NewInstance()
        {
            return new HelpFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_help, container, false);
        }
    }
}

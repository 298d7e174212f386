/*
 * Base class for the agent and client home screens. OnCreate picks the layout from whichever user
 * is cached, then sets up the toolbar, drawer toggle, emergency button and home fragment, and
 * keeps the title, drawer indicator and checked menu item in step with the fragment back stack.
 * The emergency button checks that GPS is on, starts GPS updates into CurrentLocation through the
 * ILocationListener callbacks, and launches the camera to write a photo into the static App._file.
 * Subclasses read that file, and CurrentLocation, when the capture result arrives.
 * ReverseGeocodeLocation starts background geocoding into _locationTask without waiting for it.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.Models.GoogleGeocodingResponse;
using VelvaTec.Droid.Fragments;
using VelvaTec.Domain.DTOs;
using VelvaTec.Mobile.Shared.Services;
using MediaStore = Android.Provider.MediaStore;

using File = Java.IO.File;
using Permission = Android.Content.PM.Permission;
using Uri = Android.Net.Uri;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Address = VelvaTec.Domain.Models.GoogleGeocodingResponse.Address;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace VelvaTec.Droid.Activities
{
    [Activity]
    public abstract class BaseActivity : AppCompatActivity, ILocationListener, View.IOnClickListener
    {
        /// <summary>
        /// Static fields, so the capture file chosen here is still set when a subclass's
        /// OnActivityResult reads it in the same process.
        /// </summary>
        public static class App
        {
            public static File _file;
            public static File _dir;
            public static Bitmap bitmap;
        }
        private object _locationLock = new object();
        private LocationManager _locationManager;

        private Task<Address> _locationTask;
        /// <summary>
        /// Request code for the camera launch; the subclass result handler must compare against the
        /// same value.
        /// </summary>
        private int _imageCapture = 2000;

        private Toolbar _toolbar;
        protected abstract int LayoutResource { get; }
        /// <summary>
        /// Ids of drawer menu items. Subclasses update them on navigation, and OnBackPressed
        /// re-checks PreviousNavigationId after popping.
        /// </summary>
        protected int CurrentNavigationId { get; set; }
        protected int PreviousNavigationId { get; set; }
        /// <summary>
        /// Starts as the last known GPS fix when the emergency sequence begins. OnLocationChanged
        /// then replaces it with each non-null update; it is null until a fix exists.
        /// </summary>
        protected Location CurrentLocation { get; private set; }
        /// <summary>
        /// Assigned only when a broker is cached; otherwise it stays null.
        /// </summary>
        protected FloatingActionButton EmergencyButton { get; private set; }

        /// <summary>
        /// An agent takes precedence over a client when choosing the layout. Home() needs the
        /// navigation view and fragment container from that layout, so it runs after SetContentView
        /// and the toolbar set-up.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Cache.Instance.Agent != null)
            {
                SetContentView(Resource.Layout.activity_home_agent);
            }
            else if (Cache.Instance.Client != null)
            {
                SetContentView(Resource.Layout.activity_home_client);
            }

            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayShowTitleEnabled(true);
            if (Cache.Instance.Broker != null)
            {
                EmergencyButton = FindViewById<FloatingActionButton>(Resource.Id.fab);
                EmergencyButton.Click += (sender, args) => { InitializeEmergencySequence(); };
                EmergencyButton.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(Cache.Instance.Broker.NavigationBarColor));
            }
            var drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            var toggle = new ActionBarDrawerToggle(this, drawer, _toolbar, Resource.String.drawer_open,
                Resource.String.drawer_close);
            drawer.AddDrawerListener(toggle);
            toggle.SyncState();
            Home();

            // With the drawer indicator disabled, the toolbar's navigation icon acts as a back
            // arrow and its clicks arrive in OnClick.
            toggle.ToolbarNavigationClickListener = this;
            // InitializeEmergencySequence depends on this manager, so it has to be set during
            // OnCreate.
            _locationManager = LocationManager.FromContext(this);
            // An empty stack restores the Home title, the hamburger indicator and the checked Home
            // item; any entry switches the indicator to a back arrow.
            SupportFragmentManager.BackStackChanged += (sender, args) =>
            {
                if (SupportFragmentManager.BackStackEntryCount == 0)
                {
                    Title = "Home";
                    toggle.DrawerIndicatorEnabled = true;
                    FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(Resource.Id.nav_home)
                        .SetChecked(true);
                }
                else
                {
                    toggle.DrawerIndicatorEnabled = false;
                }
            };
            SetActionBarColor();
        }

        /// <summary>
        /// The drawer is closed first; with no fragments on the stack, base handling leaves the
        /// activity. PopBackStack is asynchronous, so the count still includes the entry being
        /// popped. A count of 1 therefore means the stack will be empty, which is why the title and
        /// current id reset to Home.
        /// </summary>
        public override void OnBackPressed()
        {
            var drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            if (drawer.IsDrawerOpen(GravityCompat.Start))
            {
                drawer.CloseDrawer(GravityCompat.Start);
            }
            else if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                base.OnBackPressed();
            }
            else
            {
                SupportFragmentManager.PopBackStack();
                if (SupportFragmentManager.BackStackEntryCount == 1)
                {
                    Title = "Home";
                    CurrentNavigationId = Resource.Id.nav_home;
                }

                try
                {
                    // FindItem gives null for an id that is not in the menu, such as an unset
                    // PreviousNavigationId of 0; the resulting exception is swallowed so Back
                    // still works.
                    FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(PreviousNavigationId)
                        .SetChecked(true);
                }
                catch (Exception)
                {
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The Up button acts as Back only while fragments are stacked; base handling runs in every
        /// case.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home && SupportFragmentManager.BackStackEntryCount > 0)
            {
                OnBackPressed();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Clears the cached session, closes this screen and opens the login screen.
        /// </summary>
        protected void LogOut()
        {
            Cache.Instance.Clear();
            Finish();
            StartActivity(new Intent(this, typeof(LoginActivity)));
        }

        /// <summary>
        /// Popping from a null name with the inclusive flag empties the whole back stack. The home
        /// fragment is added without a back stack entry, so Back from Home leaves the activity.
        /// </summary>
        protected void Home()
        {
            CurrentNavigationId = Resource.Id.nav_home;
            FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(CurrentNavigationId).SetChecked(true);
            SupportFragmentManager.PopBackStack(null, (int)PopBackStackFlags.Inclusive);
            Title = "Home";

            // Agents see the broker fragment and clients the agent fragment with the client's own
            // agent.
            if (Cache.Instance.Agent != null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, BrokerFragment.NewInstance(Cache.Instance.Broker), "Home")
                    .SetTransition(FragmentTransaction.TransitFragmentOpen)
                    .Commit();
            }
            else if (Cache.Instance.Client != null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, AgentFragment.NewInstance(Cache.Instance.Client.Agent), "Home")
                    .SetTransition(FragmentTransaction.TransitFragmentOpen)
                    .Commit();
            }
        }

        /// <summary>
        /// A missing broker or an unparsable colour string leaves the toolbar's default colour.
        /// </summary>
        protected void SetActionBarColor()
        {
            try
            {
                _toolbar.SetBackgroundColor(Color.ParseColor(Cache.Instance.Broker.NavigationBarColor));
            }
            catch (Exception)
            {
            }
        }

        private bool GPSEnabled()
        {
            return _locationManager.IsProviderEnabled(LocationManager.GpsProvider);
        }

        /// <summary>
        /// With GPS off, the user is offered location settings and the sequence stops; it has to be
        /// started again afterwards. GPS updates are requested at most every 30 s or every 5 m of
        /// movement. Each capture gets a unique file under Pictures/EmergencyPictures, and the
        /// camera writes the full image to its FileProvider URI. If no camera app resolves the
        /// intent, nothing happens; any exception shows a "Permission Error" toast.
        /// </summary>
        protected void InitializeEmergencySequence()
        {
            if (!GPSEnabled())
            {
                DialogHelper.AlertDialog(this, "Warning", "Your GPS is not enabled. Do you want to enable it?",
                    null, "Yes", () =>
                    {
                        StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                    }, "No", null);

                return;
            }
            _locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 30 * 1000, 5, this);
            CurrentLocation = _locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
            Intent imageIntent = new Intent(MediaStore.ActionImageCapture);
            App._dir = new File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "EmergencyPictures");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
            try
            {
                if (imageIntent.ResolveActivity(PackageManager) != null)
                {
                    App._file = new File(App._dir, string.Format("emergencyPhoto_{0}.jpg", Guid.NewGuid()));
                    imageIntent.PutExtra(MediaStore.ExtraOutput, FileProvider.GetUriForFile(ApplicationContext, GetString(Resource.String.package_name), App._file));
                    StartActivityForResult(imageIntent, _imageCapture);

                }
            }
            catch (Exception)
            {
                Toast.MakeText(this, "Permission Error", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Null updates are ignored, so the previous fix is kept.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            if (location != null)
            {
                CurrentLocation = location;
            }
        }

        /// <summary>
        /// These provider callbacks are required by ILocationListener and do nothing.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        /// <summary>
        /// This activity receives clicks from the toolbar navigation through the drawer toggle.
        /// </summary>
        public void OnClick(View v)
        {
            // The toolbar navigation view has no id, so only that click pops the back stack.
            if (v.Id == View.NoId && SupportFragmentManager.BackStackEntryCount > 0)
            {
                OnBackPressed();
            }
        }

        /// <summary>
        /// A passed location replaces CurrentLocation. With neither, no task starts and
        /// _locationTask keeps its earlier value. Any geocoding failure turns into a null result.
        /// </summary>
        protected void ReverseGeocodeLocation(Location location = null)
        {
            if (location != null)
            {
                CurrentLocation = location;
            }

            if (CurrentLocation == null)
            {
                return;
            }

            // Starts geocoding in the background and leaves the task in _locationTask without
            // waiting for it. The task reads one fix, taken here, as location updates replace
            // CurrentLocation meanwhile.
            var fix = CurrentLocation;
            _locationTask = Task.Factory.StartNew<Address>(() =>
            {
                var geocodingServiceLocal = new GeocodingService(AndroidLogger.Create("GeocodingService"));
                try
                {
                    return geocodingServiceLocal.ReverseGeocodeAsync(GetString(Resource.String.Google_API_Key),
                        fix.Latitude, fix.Longitude).Result;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }
    }
}

/*
 * Runs the agent's home screen on top of BaseActivity, which supplies the layout, drawer, toolbar
 * and emergency button. Creation fills the drawer header from the cached agent and broker, builds
 * the agent and geocoding services, and requests any runtime permissions not yet granted. Drawer
 * choices either push a fragment onto the back stack or open a confirmation dialog for check-in,
 * check-out or logout. When the camera capture started by BaseActivity returns, OnActivityResult
 * registers the photo with the media scanner, sounds a looping alarm, reverse-geocodes the current
 * fix, turns on the flashlight and opens a send intent carrying the photo and a help message for
 * the cached contacts. A long press on the emergency button stops the alarm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Domain.Models.GoogleGeocodingResponse;
using VelvaTec.Domain.Responses;
using VelvaTec.Droid.Fragments;
using VelvaTec.Mobile.Shared.Services;
using Newtonsoft.Json;
using NLog;
using Xamarin.Essentials;
using Debug = System.Diagnostics.Debug;
using File = Java.IO.File;
using Timer = System.Timers.Timer;
using Uri = Android.Net.Uri;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Address = VelvaTec.Domain.Models.GoogleGeocodingResponse.Address;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace VelvaTec.Droid.Activities
{
    /// <summary>
    /// Serves as the listener for both drawer menu selections and long presses on the emergency
    /// button.
    /// </summary>
    [Activity(Label = "Home", Theme = "@style/AppTheme.NoActionBar")]
    public class AgentHomeActivity : BaseActivity, NavigationView.IOnNavigationItemSelectedListener,
        View.IOnLongClickListener
    {
        /// <summary>
        /// Request code for the single batched permission request; OnRequestPermissionsResult
        /// ignores results that carry any other code.
        /// </summary>
        private static int _permissionCheckRequestCode = 1005;
        /// <summary>
        /// Has the same value as the request code BaseActivity passes to StartActivityForResult for
        /// the camera, so OnActivityResult can recognise the capture; if the two differ, the
        /// emergency steps never run.
        /// </summary>
        private static int _imageCapture = 2000;
        public Bitmap image;
        private object _locationLock = new object();
        private Task<Address> _locationTask;
        /// <summary>
        /// Released and replaced by a new player on each capture; OnLongClick stops the current one.
        /// </summary>
        private MediaPlayer player = new MediaPlayer();
        /// <summary>
        /// Used by CheckInAsync; OnActivityResult builds its own geocoding service inside its
        /// background task instead of using _geocodingService.
        /// </summary>
        private IAgentService _agentService;
        private IGeocodingService _geocodingService;

        /// <summary>
        /// ShowPermissions fills this list and sends its contents in one RequestPermissions call.
        /// </summary>
        private List<string> permissions = new List<string>();
        protected override int LayoutResource => Resource.Layout.activity_home_agent;

        /// <summary>
        /// base.OnCreate sets the content view and assigns EmergencyButton. It therefore has to run
        /// before the drawer header lookups and before the long-click registration.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitializeAgent();
            EmergencyButton.SetOnLongClickListener(this);
        }

        /// <summary>
        /// Reads Cache.Instance.Broker and Cache.Instance.Agent, so both must be set before this
        /// activity is created. Header view 0 is the drawer header that holds the colour, name and
        /// email. ShowPermissions runs on every creation, so anything still denied is asked for
        /// again.
        /// </summary>
        private void InitializeAgent()
        {
            var navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);
            navigationView.GetHeaderView(0)
                .SetBackgroundColor(Color.ParseColor(Cache.Instance.Broker.NavigationBarColor));
            navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.userNameDisplay).Text =
                Cache.Instance.Agent.FirstName + " " + Cache.Instance.Agent.LastName;
            navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.userEmailDisplay).Text =
                Cache.Instance.Agent.Email;
            _agentService = new AgentService(AndroidLogger.Create("AgentService"));
            _geocodingService = new GeocodingService(AndroidLogger.Create("GeocodingService"));
            ShowPermissions();
        }

        /// <summary>
        /// Returning true marks the tapped item as selected. The dialog branches return false,
        /// which leaves the highlight and the navigation ids unchanged until the user confirms.
        /// Picking the item that is already current only closes the drawer.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            var selectedId = item.ItemId;
            var drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            if (selectedId == CurrentNavigationId)
            {
                drawer.CloseDrawer(GravityCompat.Start);
                return true;
            }

            drawer.CloseDrawer(GravityCompat.Start);
            if (selectedId == Resource.Id.nav_home)
            {
                Home();
            }
            else if (selectedId == Resource.Id.nav_contact)
            {
                // Each fragment branch replaces the container and adds a back stack entry named
                // after its tag. Back then returns to the previous screen, and BaseActivity's
                // BackStackChanged handler switches the drawer indicator to an arrow.
                Title = "Contacts";
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, ContactsFragment.NewInstance(this), "Contacts")
                    .SetTransition(FragmentTransaction.TransitFragmentOpen)
                    .AddToBackStack("Contacts")
                    .Commit();
            }
            else if (selectedId == Resource.Id.nav_check_in_agent)
            {
                // CheckInAsync runs only on "Yes". Its own try/catch handles its failures, so the
                // async lambda does not throw into the dialog.
                DialogHelper.AlertDialog(this,
                    "Check In",
                    "Do you want to check in?",
                    null,
                    "Yes",
                    async () => { await CheckInAsync(); },
                    "No", null);
                return false;
            }
            else if (selectedId == Resource.Id.nav_check_out_agent)
            {
                // CheckOutAsync changes only the UI; see that method.
                DialogHelper.AlertDialog(this,
                    "Check Out",
                    "Do you want to check out?",
                    null,
                    "Yes",
                    async () => { await CheckOutAsync(); },
                    "No", null);
                return false;
            }
            else if (selectedId == Resource.Id.nav_agent_profile)
            {
                Title = "Profile";
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, AgentProfileFragment.NewInstance(), "Profile")
                    .SetTransition(FragmentTransaction.TransitFragmentOpen)
                    .AddToBackStack("Profile")
                    .Commit();
            }
            else if (selectedId == Resource.Id.nav_help)
            {
                Title = "Help";
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, HelpFragment.NewInstance(), "Help")
                    .SetTransition(FragmentTransaction.TransitFragmentOpen)
                    .AddToBackStack("Help")
                    .Commit();
            }
            else if (selectedId == Resource.Id.nav_logout)
            {
                // LogOut in BaseActivity clears the cache and replaces this activity with the
                // login screen.
                DialogHelper.AlertDialog(this, "", "Are you sure you want to log out?", null,
                    "Yes", LogOut, "No", null);
                return false;
            }

            // Only the home and fragment branches reach this point. Example: going from Home to
            // Contacts leaves PreviousNavigationId = nav_home and CurrentNavigationId =
            // nav_contact, and BaseActivity.OnBackPressed uses the former to re-check the menu
            // item.
            PreviousNavigationId = CurrentNavigationId;
            CurrentNavigationId = selectedId;
            return true;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == _permissionCheckRequestCode)
            {
                var permissionGranted = grantResults.Length > 0;
                // One denial among all the results counts as failure, and so does a cancelled
                // request, which gives an empty array.
                for (var i = 0; i < grantResults.Length; i++)
                {
                    if (grantResults[i] != Permission.Granted)
                    {
                        permissionGranted = false;
                        break;
                    }
                }

                // On "Yes", ShowPermissions is called again. InitialPermissionsChecked stays false
                // here, so CheckPermissions keeps showing its explanation instead of the welcome
                // toast.
                if (!permissionGranted)
                {
                    DialogHelper.AlertDialog(this, "Warning",
                        "You have not accepted all permissions and may not be able to trigger all emergency steps. Do you want to change your preferences?",
                        null, "Yes", () => ShowPermissions(), "No", null);
                    return;
                }

                // Set only when every result in a non-empty array is Granted.
                Cache.Instance.InitialPermissionsChecked = true;
            }
        }

        /// <summary>
        /// async void, so after each await the method continues on the UI thread and BaseActivity
        /// does not wait for it. A cancelled capture, or any other request code, does nothing. The
        /// steps run in this order: media scan, alarm, then geocode, flashlight and send intent.
        /// The alarm sits in its own try, so an audio failure does not block the message.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == _imageCapture)
            {
                if (resultCode == Result.Ok)
                {
                    // The scan broadcast makes the new photo visible to gallery apps.
                    Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    Uri contentUri;

                    if (int.Parse(Build.VERSION.Sdk) >= 24)
                    {
                        contentUri = FileProvider.GetUriForFile(ApplicationContext, GetString(Resource.String.package_name), App._file);
                    }
                    else
                    {
                        contentUri = Uri.FromFile(App._file);
                    }
                    mediaScanIntent.SetData(contentUri);
                    SendBroadcast(mediaScanIntent);

                    // The alarm is played only when the camera permission is granted. Without it a
                    // dialog is shown, but the location and message steps below still run.
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) == Permission.Granted)
                    {
                        try
                        {
                            // The asset descriptor's StartOffset and Length locate alarm.mp3
                            // inside the APK. The descriptor is closed once SetDataSource has read
                            // it.
                            var fd = Assets.OpenFd("alarm.mp3");
                            // Releasing the previous player ends its alarm and frees it.
                            player.Release();
                            player = new MediaPlayer();
                            var alarm = player;
                            player.Looping = true;
                            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
                            fd.Close();
                            player.SetVolume(100, 100);

                            // Prepare is synchronous, which is acceptable for a local asset; Start
                            // must come after it.
                            player.Prepare();

                            player.Start();
                            // System.Timers.Timer fires on a pool thread, so the stop is posted to
                            // the UI thread, where the player is replaced.
                            var timer = new Timer();
                            var seconds = 0;
                            timer.Interval = 1000;

                            timer.Elapsed += (sender, args) =>
                            {
                                seconds++;
                                // Eight one-second ticks give about 8 seconds of alarm before it
                                // stops by itself; an alarm that a newer capture released is left
                                // alone.
                                if (seconds >= 8)
                                {
                                    RunOnUiThread(() =>
                                    {
                                        if (alarm == player)
                                        {
                                            alarm.Stop();
                                        }
                                    });
                                    timer.Stop();
                                }
                            };

                            timer.Start();
                        }
                        catch (Exception ex)
                        {
                            // Errors in setting up the audio are only logged, and the method
                            // continues to the location step.
                            Android.Util.Log.Error("BaseActivity", new Java.Lang.Throwable(ex.Message), "Error playing audio");
                        }
                    }
                    else
                    {
                        DialogHelper.AlertDialog(this, "Error", "You need to grant permission to use camera from App Settings in order to use this feature",
                        null, "Close", null, null);
                    }

                    // Covers the geocoding, message and intent steps; any exception from them
                    // becomes an error dialog with its message.
                    try
                    {
                        // BaseActivity seeds CurrentLocation with the last known GPS fix before
                        // launching the camera, and the location listener refreshes it. When it is
                        // null the method ends silently, with no message, no flashlight and no
                        // toast.
                        if (CurrentLocation != null)
                        {
                            // Geocoding runs on a pool thread and blocks on .Result there, so the
                            // UI thread stays free while the request is awaited. It reads one fix,
                            // taken here, as location updates replace CurrentLocation meanwhile.
                            var fix = CurrentLocation;
                            _locationTask = Task.Factory.StartNew<Address>(() =>
                            {
                                // Each capture builds a new GeocodingService instead of using
                                // _geocodingService.
                                var geocodingServiceLocal = new GeocodingService(AndroidLogger.Create("GeocodingService"));
                                try
                                {
                                    return geocodingServiceLocal.ReverseGeocodeAsync(GetString(Resource.String.Google_API_Key),
                                        fix.Latitude, fix.Longitude).Result;
                                }
                                catch (Exception)
                                {
                                    // When geocoding fails (network, quota), the text carries the
                                    // coordinates instead; only a place with no address gives null
                                    // and the "Undefined Address" toast.
                                    return new Address { FormattedAddress = FormattableString.Invariant($"{fix.Latitude}, {fix.Longitude}") };
                                }
                            });

                            // Awaiting resumes on the UI thread, where the dialogs and
                            // StartActivity below must run.
                            var address = await _locationTask;
                            if (address != null)
                            {
                                var fullAddress = address.FormattedAddress;

                                var ecList = Cache.Instance.Contacts;
                                // The message is the fixed help text, then the formatted address,
                                // then the agent's first and last name.
                                var message = "HELP!!! I am in danger. Please call 911 with my location - " + fullAddress + ". " +
                                    Cache.Instance.Agent.FirstName + " " + Cache.Instance.Agent.LastName;


                                // Empty phone numbers are skipped, and each kept number is
                                // followed by ";". For example, contacts with "555-0100", "" and
                                // "555-0101" give "555-0100;555-0101;".
                                var numbers = "";
                                foreach (var ec in ecList)
                                {
                                    if (!ec.PhoneNumber.Equals(""))
                                    {
                                        numbers += ec.PhoneNumber + ";";
                                    }
                                }

                                // The recipients go both into the smsto: URI and into the
                                // "address" extra. The text goes into "sms_body", and the photo is
                                // attached as ExtraStream through its FileProvider URI.
                                Uri uri = Uri.Parse("smsto:" + numbers);
                                Intent smsIntent = new Intent(Intent.ActionSend, uri);
                                smsIntent.SetType("image/png");
                                smsIntent.PutExtra("address", numbers);
                                smsIntent.PutExtra("sms_body", message);
                                smsIntent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(ApplicationContext, GetString(Resource.String.package_name), App._file));
                                // A flashlight failure shows the same dialog whatever the
                                // exception type, and the send intent is still started afterwards.
                                try
                                {
                                    if (int.Parse(Build.VERSION.Sdk) >= 23)
                                    {
                                        await Flashlight.TurnOnAsync();
                                    }
                                    else
                                    {
                                        await Flashlight.TurnOnAsync();
                                    }
                                }
                                catch (FeatureNotSupportedException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again",
                                        null, "Close", null, null);
                                }
                                catch (PermissionException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again",
                                        null, "Close", null, null);
                                }
                                catch (Exception)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again",
                                        null, "Close", null, null);
                                }

                                // The flashlight is switched on before the send intent is
                                // launched.
                                StartActivity(smsIntent);
                                // The flashlight stays on for 10 seconds before it is turned off;
                                // the UI thread stays free meanwhile.
                                await Task.Delay(10000);
                                // A failure to switch the flashlight off shows the same dialog; it
                                // is not retried.
                                try
                                {
                                    if (int.Parse(Build.VERSION.Sdk) >= 23)
                                    {
                                        await Flashlight.TurnOffAsync();
                                    }
                                    else
                                    {
                                        await Flashlight.TurnOffAsync();
                                    }
                                }
                                catch (FeatureNotSupportedException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again",
                                        null, "Close", null, null);
                                }
                                catch (PermissionException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again",
                                        null, "Close", null, null);
                                }
                                catch (Exception)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again",
                                        null, "Close", null, null);
                                }
                            }
                            else if (address == null)
                            {
                                Toast.MakeText(this, "Undefined Address", ToastLength.Short).Show();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches errors from the geocoding task, the intent set-up and
                        // StartActivity.
                        DialogHelper.AlertDialog(this, "Error", ex.Message,
                            null, "Close", null, null);
                    }


                }
            }
        }

        /// <summary>
        /// Before the first full grant, explains why the permissions are needed and offers
        /// ShowPermissions. Once InitialPermissionsChecked is set, it shows a welcome toast
        /// instead.
        /// </summary>
        private void CheckPermissions()
        {
            if (!Cache.Instance.InitialPermissionsChecked)
            {
                DialogHelper.AlertDialog(this, null,
                    "In order for you to trigger the emergency sequence properly, the app will require you to accept some permissions.",
                    null, "OK", (() => ShowPermissions()), "Cancel", null);
            }
            else
            {
                Toast.MakeText(this, "Welcome back", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Checks five permissions one by one and sends a single request for those not granted. If
        /// all five are granted, no request is made and OnRequestPermissionsResult is not called.
        /// </summary>
        private void ShowPermissions()
        {
            if (CheckPermission(Manifest.Permission.AccessFineLocation) != Permission.Granted)
            {
                permissions.Add(Manifest.Permission.AccessFineLocation);
            }

            if (CheckPermission(Manifest.Permission.Camera) != Permission.Granted)
            {
                permissions.Add(Manifest.Permission.Camera);
            }

            if (CheckPermission(Manifest.Permission.Flashlight) != Permission.Granted)
            {
                permissions.Add(Manifest.Permission.Flashlight);
            }

            if (CheckPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                permissions.Add(Manifest.Permission.WriteExternalStorage);
            }

            if (CheckPermission(Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                permissions.Add(Manifest.Permission.ReadExternalStorage);
            }

            if (permissions.Count > 0)
            {
                ActivityCompat.RequestPermissions(this, permissions.ToArray(), _permissionCheckRequestCode);
            }
        }

        private Permission CheckPermission(string permission)
        {
            return ContextCompat.CheckSelfPermission(this, permission);
        }

        /// <summary>
        /// Uses CurrentLocation, or else the last known GPS fix. A missing fix shows "Location
        /// unavailable" and nothing is sent. The progress dialog appears only once a fix exists.
        /// Coordinates are cast from double to decimal for the model. If reverse geocoding returns
        /// null, the check-in is not sent and "Location unavailable for address" is shown.
        /// </summary>
        private async Task CheckInAsync()
        {
            var location = CurrentLocation;
            ProgressDialog progress = null;
            try
            {
                if (location == null)
                {
                    // Throws Java.Lang.SecurityException without location permission; the first
                    // catch below turns that into a settings dialog.
                    location = LocationManager.FromContext(this).GetLastKnownLocation(LocationManager.GpsProvider);
                }

                if (location != null)
                {
                    progress = DialogHelper.ProgressDialog(this, null, "Checking in...");
                    var address = await _geocodingService.ReverseGeocodeAsync(GetString(Resource.String.Google_API_Key),
                        location.Latitude, location.Longitude);

                    var checkInInfo = new CheckInModel
                    {
                        AgentId = Cache.Instance.Agent.Id, Latitude = (decimal)location.Latitude,
                        Longtiude = (decimal)location.Longitude
                    };
                    if (address != null)
                    {
                        checkInInfo.Address1 = address.Address1;
                        checkInInfo.City = address.City;
                        checkInInfo.State = address.State;
                        checkInInfo.Zip = address.Zip;

                        // The server's UserMessage is shown either way: in an error dialog when
                        // response.Error is set, otherwise as a toast.
                        var response = await _agentService.CheckInAsync(checkInInfo);
                        progress.Dismiss();
                        if (response.Error)
                        {
                            DialogHelper.AlertDialog(this, "Error", response.UserMessage,
                                null, "Close", null, null);
                        }
                        else
                        {
                            Toast.MakeText(this, response.UserMessage, ToastLength.Long).Show();
                            // After a successful check-in the emergency button is shown and the
                            // drawer offers check-out in place of check-in.
                            FindViewById<FloatingActionButton>(Resource.Id.fab).Show();
                            FindViewById<NavigationView>(Resource.Id.nav_view).Menu
                                .FindItem(Resource.Id.nav_check_out_agent)
                                .SetVisible(true);
                            FindViewById<NavigationView>(Resource.Id.nav_view).Menu
                                .FindItem(Resource.Id.nav_check_in_agent)
                                .SetVisible(false);
                        }

                        return;
                    }

                    progress.Dismiss();
                    Toast.MakeText(this, "Location unavailable for address", ToastLength.Long).Show();
                    return;
                }

                Toast.MakeText(this, "Location unavailable", ToastLength.Long).Show();
            }
            catch (Java.Lang.SecurityException)
            {
                DialogHelper.AlertDialog(this, "Permission Error",
                    "You need to grant permission to use location from App Settings in order to use this feature",
                    null, "Close", null, null);
            }
            catch (Exception ex)
            {
                // progress is still null when the failure happens before the fix was found, hence
                // the null-conditional call.
                progress?.Dismiss();
                DialogHelper.AlertDialog(this, "Error", ex.Message, null, "Close", null, null);
            }
        }

        /// <summary>
        /// Makes no server call and awaits nothing. It hides the emergency button, swaps the
        /// check-in and check-out menu items back, dismisses the progress dialog at once and
        /// reports success.
        /// </summary>
        private async Task CheckOutAsync()
        {
            var progress = DialogHelper.ProgressDialog(this, null, "Checking out...");

            FindViewById<FloatingActionButton>(Resource.Id.fab).Hide();
            FindViewById<NavigationView>(Resource.Id.nav_view).Menu
                .FindItem(Resource.Id.nav_check_out_agent)
                .SetVisible(false);
            FindViewById<NavigationView>(Resource.Id.nav_view).Menu
                .FindItem(Resource.Id.nav_check_in_agent)
                .SetVisible(true);

            progress.Dismiss();
            Toast.MakeText(this, "Checked out Successfully", ToastLength.Long).Show();
        }

        /// <summary>
        /// Stops whichever player is current. Returning true consumes the long press, so the
        /// button's Click handler, which would start another emergency sequence, does not also
        /// fire.
        /// </summary>
        public bool OnLongClick(View v)
        {
            player.Stop();
            Toast.MakeText(this, "Alarm Disabled", ToastLength.Long).Show();
            return true;
        }
    }
}

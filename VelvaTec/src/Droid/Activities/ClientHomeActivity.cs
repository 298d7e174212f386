/*
 * Runs the client's home screen. At creation it fills the navigation drawer header from the cached
 * client, builds the client and geocoding services, and asks for any missing location, camera or
 * storage permissions. Drawer items either swap a fragment into the content container or open a
 * confirm dialog for check-in, check-out or logout. When a result comes back with the
 * image-capture request code, it scans the photo at App._file, plays a looping alarm for about
 * eight seconds, and reverse-geocodes the current location. It then opens an SMS send screen with
 * the photo, a help message and the emergency contacts' numbers, with the flashlight lit for ten
 * seconds. The alarm lives in the shared player field, which a long press on the emergency button
 * stops.
 */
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
using Android.Views;
using Android.Widget;
using VelvaTec.Domain.DTOs;
using VelvaTec.Domain.Models;
using VelvaTec.Droid.Fragments;
using VelvaTec.Mobile.Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Address = VelvaTec.Domain.Models.GoogleGeocodingResponse.Address;
using FileProvider = Android.Support.V4.Content.FileProvider;
using Location = Android.Locations.Location;

namespace VelvaTec.Droid.Activities
{
    /// <summary>
    /// The activity is its own drawer listener, registered in InitializeClient, and its own
    /// long-click listener, registered on EmergencyButton in OnCreate.
    /// </summary>
    [Activity(Label = "Home", Theme = "@style/AppTheme.NoActionBar")]
    public class ClientHomeActivity : BaseActivity, NavigationView.IOnNavigationItemSelectedListener, View.IOnLongClickListener
    {
        /// <summary>
        /// OnRequestPermissionsResult acts only on results that carry this code, which
        /// ShowPermissions passes with its request.
        /// </summary>
        private static int _permissionCheckRequestCode = 1005;
        /// <summary>
        /// OnActivityResult runs the emergency sequence only for results with this code and
        /// Result.Ok; any other code is ignored.
        /// </summary>
        private static int _imageCapture = 2000;

        private object _locationLock = new object();
        private Task<Address> _locationTask;
        /// <summary>
        /// ShowPermissions appends each permission that is not yet granted to this field, and the
        /// whole list goes out as one request.
        /// </summary>
        private List<string> permissions = new List<string>();

        private IClientService _clientService;
        private IGeocodingService _geocodingService;
        /// <summary>
        /// OnLongClick stops whichever player this holds, and each photo result releases and
        /// replaces it. The first instance is never given a data source.
        /// </summary>
        MediaPlayer player = new MediaPlayer();

        /// <summary>
        /// Gives the base activity the client home layout.
        /// </summary>
        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.activity_home_client;
            }
        }

        /// <summary>
        /// EmergencyButton is inherited from the base activity. With this activity as its
        /// long-click listener, a long press calls OnLongClick.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitializeClient();
            EmergencyButton.SetOnLongClickListener(this);


        }

        /// <summary>
        /// Reads Cache.Instance.Client for the header, so the client must already be cached when
        /// the activity starts; a null client would throw here. The services are built before
        /// ShowPermissions runs.
        /// </summary>
        private void InitializeClient()
        {


            NavigationView navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);
            // Header index 0 is the first header view of the drawer, which holds the name and
            // email text views set below.
            navigationView.GetHeaderView(0).SetBackgroundColor(Color.Blue);
            navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.home_clientName).Text = Cache.Instance.Client.FirstName + " " + Cache.Instance.Client.LastName;
            navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.home_clientEmail).Text = Cache.Instance.Client.Email;

            _clientService = new ClientService(AndroidLogger.Create(nameof(ClientService)));
            _geocodingService = new GeocodingService(AndroidLogger.Create(nameof(GeocodingService)));

            ShowPermissions();
        }

        /// <summary>
        /// Returning true marks the item as selected and records it as current. Items that only
        /// open a dialog (check-in, check-out, logout) return false, so the selection and
        /// CurrentNavigationId stay on the page still shown.
        /// </summary>
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            var drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            // Tapping the page already shown only closes the drawer. For example, Contacts tapped
            // while Contacts is current pushes no second Contacts fragment onto the back stack.
            if (id == CurrentNavigationId)
            {
                drawer.CloseDrawer(GravityCompat.Start);
                return true;
            }

            drawer.CloseDrawer(GravityCompat.Start);

            if (id == Resource.Id.nav_home)
            {
                // Home is provided by the base activity.
                Home();
            }
            else if (id == Resource.Id.nav_client_contacts)
            {
                Title = "Contacts";
                // Each fragment page replaces the container's content and goes onto the back stack
                // under its tag, so Back returns to the previous page.
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ContactsFragment.NewInstance(this), "Contacts").SetTransition((int)FragmentTransit.FragmentOpen).AddToBackStack("Contacts").Commit();
            }
            else if (id == Resource.Id.nav_client_cases)
            {
                Title = "Broker Info";
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, BrokerFragment.NewInstance(Cache.Instance.Broker), "BrokerInfo").SetTransition((int)FragmentTransit.FragmentOpen).AddToBackStack("BrokerInfo").Commit();
            }
            else if (id == Resource.Id.nav_client_checkIn)
            {
                // Check-in runs only if the user taps Yes. CheckInAsync handles its own errors and
                // progress dialog.
                DialogHelper.AlertDialog(this, "Check In", "Do you want to check in?", null, "Yes", async () => { await CheckInAsync(); }, "No");
                return false;
            }
            else if (id == Resource.Id.nav_client_checkOut)
            {
                DialogHelper.AlertDialog(this, "Check Out", "Do you want to check out?", null, "Yes", async () => { await CheckOutAsync(); }, "No");
                return false;
            }
            else if (id == Resource.Id.nav_client_profile)
            {
                Title = "Profile";
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ClientProfileFragment.NewInstance(), "Profile").SetTransition((int)FragmentTransit.FragmentOpen).AddToBackStack("Profile").Commit();
            }
            else if (id == Resource.Id.nav_client_help)
            {
                Title = "Help";
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, HelpFragment.NewInstance(), "Help").SetTransition((int)FragmentTransit.FragmentOpen).AddToBackStack("Help").Commit();
            }
            else if (id == Resource.Id.nav_client_logout)
            {
                DialogHelper.AlertDialog(this, "", "Are you sure you want to log out?", null, "Yes", () => LogOut(), "No");
                return false;
            }

            // Both ids are updated only for items that actually changed the page.
            PreviousNavigationId = CurrentNavigationId;
            CurrentNavigationId = id;

            return true;
        }

        /// <summary>
        /// grantResults holds one entry per requested permission, in the order they were asked for.
        /// A single denied entry is enough to raise the warning dialog.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == _permissionCheckRequestCode)
            {
                bool isPermitted = grantResults.Length > 0;
                // An empty grantResults, which happens when the request is interrupted, counts as
                // a denial.
                for (int i = 0; i < grantResults.Length; i++)
                {
                    if (grantResults[i] != Permission.Granted)
                    {
                        isPermitted = false;
                        break;
                    }
                }

                if (!isPermitted)
                {
                    // Tapping Yes calls ShowPermissions again, so only the permissions still
                    // missing are added to the next request.
                    DialogHelper.AlertDialog(this, "Warning", "You have not accepted all permissions and may not be able to trigger all emergency steps. Do you want to change your preferences?", null, "Yes", () => ShowPermissions(), "No");
                }
                else
                {
                    // CheckPermissions reads this flag to decide between asking for permissions
                    // again and showing the welcome toast.
                    Cache.Instance.InitialPermissionsChecked = true;
                }
            }
        }

        /// <summary>
        /// Because the method is async void, the awaits below hand the UI thread back while
        /// geocoding and the flashlight delay run. Exceptions from the location part are caught by
        /// the try around it.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == _imageCapture)
            {
                if (resultCode == Result.Ok)
                {
                    Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    Android.Net.Uri contentUri;
                    if (int.Parse(Build.VERSION.Sdk) >= 24)
                    {
                        contentUri = FileProvider.GetUriForFile(ApplicationContext, this.GetString(Resource.String.package_name), App._file);
                    }
                    else
                    {
                        contentUri = Android.Net.Uri.FromFile(App._file);
                    }
                    mediaScanIntent.SetData(contentUri);
                    SendBroadcast(mediaScanIntent);

                    // The camera permission gates only the alarm. The location and SMS steps below
                    // run whether it is granted or not.
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) == Permission.Granted)
                    {
                        try
                        {
                            var afd = Assets.OpenFd("alarm.mp3");
                            // A new player is made for each photo and replaces the field, so
                            // OnLongClick only stops the latest alarm; releasing the previous one
                            // ends its alarm and frees it.
                            player.Release();
                            player = new MediaPlayer();
                            // The timer closure keeps this local copy, so it can tell whether the
                            // field still holds the same player when the timer fires.
                            var alarm = player;
                            player.Looping = true;
                            player.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);               // sets the song to be played
                            afd.Close();
                            player.SetVolume(100, 100);        // sets the volume to full
                            player.Prepare();                           // prepares the song for playback
                            player.Start();                             // starts the song's playback

                            // starts a timer for 8 seconds that stops the song's playback
                            System.Timers.Timer timer = new System.Timers.Timer();
                            // The closure captures this counter, and each Elapsed tick raises it
                            // by one.
                            int seconds = 0;
                            timer.Interval = 1000;

                            // Elapsed fires on a pool thread every 1000 ms; after the eighth tick
                            // the alarm stops, about 8 seconds after it starts, since Looping
                            // would otherwise play it forever. The stop is posted to the UI thread,
                            // where the player is replaced, and leaves an alarm that a newer photo
                            // released alone.
                            timer.Elapsed += (object sender, System.Timers.ElapsedEventArgs args) =>
                            {
                                seconds += 1;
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
                        catch (Exception e)
                        {
                            Android.Util.Log.Error(nameof(BaseActivity), new Java.Lang.Throwable(e.Message), "Error playing audio");
                        }
                    }
                    else
                    {
                        DialogHelper.AlertDialog(this, "Error", "You need to grant permission to use camera from App Settings in order to use this feature", null, "Close");
                    }

                    // starts a task to get the current reverse geocode of the phone's location, and send sms and flashlight operations
                    try
                    {
                        // With no CurrentLocation, nothing more happens: no SMS, no flashlight and
                        // no toast.
                        if (CurrentLocation != null)
                        {
                            // One fix, taken here, as location updates replace CurrentLocation
                            // while the task runs.
                            Location fix = CurrentLocation;
                            // StartNew runs the lambda on a thread-pool thread, so the blocking
                            // .Result inside never holds the UI thread.
                            _locationTask = Task<Address>.Factory.StartNew(() =>
                            {
                                // A fresh service is built inside the task instead of reusing
                                // _geocodingService.
                                GeocodingService service = new GeocodingService(AndroidLogger.Create(nameof(GeocodingService)));
                                try
                                {
                                    // Runs on a pool thread and blocks on .Result. A place with no
                                    // address gives null and the "Undefined Address" toast.
                                    return service.ReverseGeocodeAsync(this.GetString(Resource.String.Google_API_Key), fix.Latitude, fix.Longitude).Result;
                                }
                                catch (Exception)
                                {
                                    // When geocoding fails (network, quota), the text carries the
                                    // coordinates instead.
                                    return new Address { FormattedAddress = FormattableString.Invariant($"{fix.Latitude}, {fix.Longitude}") };
                                }
                            });

                            // The await resumes on the UI thread, so the toasts, dialogs and
                            // StartActivity calls below run on the thread Android requires.
                            Address address = await _locationTask;

                            if (address != null)
                            {
                                string location = address.FormattedAddress;
                                // A null contacts list, or a contact with a null PhoneNumber,
                                // throws here or in the loop, and the outer catch then shows its
                                // error dialog.
                                List<EmergencyContactDTO> emergencyContactDTOs = Cache.Instance.Contacts;
                                string body = "HELP!!! I am in danger. Please call 911 with my location - " + location + ". " +
                                    Cache.Instance.Client.FirstName + " " + Cache.Instance.Client.LastName;
                                // Each non-empty number is followed by a semicolon. For example,
                                // contacts "5551234", "" and "5559876" give "5551234;5559876;".
                                string numbers = "";
                                foreach (EmergencyContactDTO emergencyContactDTO in emergencyContactDTOs)
                                {
                                    if (!emergencyContactDTO.PhoneNumber.Equals(""))
                                    {
                                        numbers = numbers + emergencyContactDTO.PhoneNumber + ";";
                                    }
                                }
                                // The numbers go both into the smsto URI and into the "address"
                                // extra. The message text goes into "sms_body".
                                Android.Net.Uri uri = Android.Net.Uri.Parse("smsto:" + numbers);
                                Intent smsIntent = new Intent(Intent.ActionSend, uri);
                                // With type image/png and the photo in ExtraStream, the send
                                // screen opens with the picture attached. The content URI here is
                                // built through FileProvider at every API level.
                                smsIntent.SetType("image/png");
                                smsIntent.PutExtra("address", numbers);
                                smsIntent.PutExtra("sms_body", body);
                                smsIntent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(ApplicationContext, this.GetString(Resource.String.package_name), App._file));

                                // The flashlight is switched on before the send screen opens. Any
                                // failure only shows a dialog and does not stop the SMS intent
                                // from starting.
                                try
                                {
                                    if (int.Parse(Build.VERSION.Sdk) >= 23)
                                    {
                                        // Turn on
                                        await Flashlight.TurnOnAsync();
                                    }
                                    else
                                    {
                                        await Flashlight.TurnOnAsync();
                                    }
                                }
                                catch (FeatureNotSupportedException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again", null, "Close");
                                }
                                catch (PermissionException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again", null, "Close");
                                }
                                catch (Exception)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again", null, "Close");
                                }

                                // Task.Delay holds the flashlight on for 10000 ms after the send
                                // screen opens, then the block below turns it off.
                                StartActivity(smsIntent);
                                //Pause so that you have time to attach; the UI thread stays free
                                await Task.Delay(10000);


                                // The turn-off step runs after the delay even if turning on
                                // failed, and any failure only shows the same dialog.
                                try
                                {
                                    if (int.Parse(Build.VERSION.Sdk) >= 23)
                                    {
                                        // Turn off
                                        await Flashlight.TurnOffAsync();
                                    }
                                    else
                                    {
                                        await Flashlight.TurnOffAsync();
                                    }
                                }
                                catch (FeatureNotSupportedException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again", null, "Close");
                                }
                                catch (PermissionException)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again", null, "Close");
                                }
                                catch (Exception)
                                {
                                    DialogHelper.AlertDialog(this, "Error", "A problem occurred with your flashlight. Please try again", null, "Close");
                                }


                            }

                            else
                            {
                                // Shown when geocoding returned null. A geocoding failure instead
                                // gives the coordinates as the address.
                                Toast.MakeText(this, "Undefined Address", ToastLength.Short).Show();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DialogHelper.AlertDialog(this, "Error", e.StackTrace, null, "Close");
                    }
                }
            }
        }

        /// <summary>
        /// Method to check the cache for initial permissions, if there are none, request the user'
        /// permission for the necessary services for the app.
        /// </summary>
        private void CheckPermissions()
        {
            // InitialPermissionsChecked is set only in OnRequestPermissionsResult, after every
            // requested permission has been granted.
            if (!Cache.Instance.InitialPermissionsChecked)
            {
                DialogHelper.AlertDialog(this, null, "In order for you to trigger the emergency sequence properly, the app will require you to accept some permissions.", null, "OK", () => ShowPermissions(), "Cancel");
            }
            else
            {
                Toast.MakeText(this, "Welcome back", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Checks four permissions one by one and adds each one that is missing. The request is
        /// sent only if at least one is missing, and its answer goes to OnRequestPermissionsResult.
        /// It is called at start-up and from the denial warning's Yes button.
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

        /// <summary>
        /// Thin wrapper over ContextCompat.CheckSelfPermission for this activity's context.
        /// </summary>
        private Permission CheckPermission(string permission)
        {
            return ContextCompat.CheckSelfPermission(this, permission);
        }

        /// <summary>
        /// Uses CurrentLocation when there is one, or else the GPS provider's last known fix. The
        /// server call is made only once both a location and an address are available. On success,
        /// the floating button is shown and the drawer offers check-out instead of check-in.
        /// </summary>
        private async Task CheckInAsync()
        {
            Location location = CurrentLocation;
            ProgressDialog progress = null;
            try
            {
                if (location == null)
                {
                    //Try to get one last time
                    location = LocationManager.FromContext(this).GetLastKnownLocation(LocationManager.GpsProvider);
                }

                if (location != null)
                {
                    // The progress dialog is created only after a location is found, so the outer
                    // catch uses ?. for the case where it was never made.
                    progress = DialogHelper.ProgressDialog(this, message: "Checking in...");
                    Address address = await _geocodingService.ReverseGeocodeAsync(this.GetString(Resource.String.Google_API_Key),
                        location.Latitude, location.Longitude);


                    // Latitude and longitude are sent as decimals converted from the fix's double
                    // values.
                    CheckInModel checkInModel = new CheckInModel()
                    {
                        ClientId = Cache.Instance.Client.Id,
                        Latitude = (decimal)location.Latitude,
                        Longtiude = (decimal)location.Longitude
                    };

                    // A null address means the server is never called; the user only sees a toast.
                    if (address != null)
                    {
                        checkInModel.Address1 = address.Address1;
                        checkInModel.City = address.City;
                        checkInModel.State = address.State;
                        checkInModel.Zip = address.Zip;
                        var response = await _clientService.CheckInAsync(checkInModel);
                        // Dismissed before the result is shown, so the progress dialog never
                        // overlaps the error dialog or toast.
                        progress.Dismiss();

                        if (response.Error)
                        {
                            DialogHelper.AlertDialog(this, "Error", response.UserMessage, null, "Close");
                        }
                        else
                        {
                            Toast.MakeText(this, response.UserMessage, ToastLength.Long).Show();
                            FindViewById<FloatingActionButton>(Resource.Id.fab).Show();
                            FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(Resource.Id.nav_client_checkOut).SetVisible(true);
                            FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(Resource.Id.nav_client_checkIn).SetVisible(false);
                        }
                    }
                    else
                    {
                        progress.Dismiss();
                        Toast.MakeText(this, "Location unavailable for address", ToastLength.Long).Show();
                    }
                }
                else
                {
                    Toast.MakeText(this, "Location unavailable", ToastLength.Long).Show();
                }
            }
            catch (Java.Lang.SecurityException)
            {
                DialogHelper.AlertDialog(this, "Permission Error", "You need to grant permission to use location from App Settings in order to use this feature", null, "Close");
            }
            catch (Exception e)
            {
                progress?.Dismiss();
                DialogHelper.AlertDialog(this, "Error", e.Message, null, "Close");
            }
        }

        /// <summary>
        /// Changes only local UI: it hides the floating button and shows check-in again in place of
        /// check-out. The progress dialog is opened and closed within the same call.
        /// </summary>
        private async Task CheckOutAsync()
        {
            var progress = DialogHelper.ProgressDialog(this, message: "Checking out...");
            FindViewById<FloatingActionButton>(Resource.Id.fab).Hide();
            FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(Resource.Id.nav_client_checkOut).SetVisible(false);
            FindViewById<NavigationView>(Resource.Id.nav_view).Menu.FindItem(Resource.Id.nav_client_checkIn).SetVisible(true);
            progress.Dismiss();

            Toast.MakeText(this, "Checked out Successfully", ToastLength.Long).Show();
        }

        /// <summary>
        /// Stops whatever player the field holds at that moment, that is, the alarm from the latest
        /// photo. Returning true consumes the long press so no other handler sees it.
        /// </summary>
        public bool OnLongClick(View v)
        {
            player.Stop();
            Toast.MakeText(this, "Alarm Disabled", ToastLength.Long).Show();
            return true;
        }
    }
}

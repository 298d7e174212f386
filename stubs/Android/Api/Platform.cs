// Stand-in for Mono.Android's smaller namespaces: Android (Manifest, Resource), .Graphics,
// .Locations (the GPS), .Media (the speaker), .Net, .OS, .Provider, .Runtime, .Util (logcat).
using System;
using System.Globalization;
using System.IO;
using Android.Content;
using Android.OS;
using AndroidHost;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        private readonly int _argb;

        public Color(int argb) => _argb = argb;

        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        /// <summary>"#RRGGBB" or "#AARRGGBB"; else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            // Named colours such as "red", which Android's parseColor also accepts, have no
            // leading '#' here and so end in the throw.
            var hex = colorString.StartsWith("#") ? colorString.Substring(1) : "";
            if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, null, out var value))
            {
                return new Color(unchecked((int)(hex.Length == 6 ? value | 0xFF000000 : value)));
            }
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public int ToArgb() => _argb;

        public override string ToString() => $"#{_argb & 0xFFFFFF:X6}";
    }

    public sealed class Bitmap;
}

namespace Android.Locations
{
    public class Location(string provider)
    {
        public string Provider => provider;

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
    }

    /// <summary>The phone's GPS: off, or on with the fix the phone set.</summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        public static LocationManager FromContext(Context context) => new LocationManager();

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Device.Fix != null;

        /// <summary>The fix; null while the GPS is off. Needs ACCESS_FINE_LOCATION.</summary>
        public Location GetLastKnownLocation(string provider)
        {
            CheckPermission(provider);
            return provider == GpsProvider ? Device.CopyOfFix() : null;
        }

        /// <summary>Feeds the listener the current fix and every later one, on the UI thread.</summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // minTime and minDistance are ignored here, while Android uses them to space out
            // updates.
            CheckPermission(provider);
            if (!Device.LocationListeners.Contains(listener))
            {
                Device.LocationListeners.Add(listener);
            }
            // Android sends only new fixes after the request, while here a fix that is already set
            // goes to the listener at once.
            if (Device.Fix != null)
            {
                Device.Post(() => listener.OnLocationChanged(Device.CopyOfFix()));
            }
        }

        private static void CheckPermission(string provider)
        {
            if (!Device.IsGranted(Manifest.Permission.AccessFineLocation))
            {
                throw new Java.Lang.SecurityException($"\"{provider}\" location provider requires ACCESS_FINE_LOCATION permission.");
            }
        }
    }
}

namespace Android.Media
{
    /// <summary>The phone's speaker; thread-safe, as the app stops it from a timer.</summary>
    public class MediaPlayer
    {
        private readonly object _lock = new object();
        private string _source;
        private bool _started;
        private bool _released;

        public bool Looping { get; set; }

        /// <summary>
        /// The offset and length are ignored and only the file name is kept, while Android plays
        /// just that range of the file.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => _source = Path.GetFileName(fd.Path);

        /// <summary>The phone plays at one volume.</summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        /// <summary>Ready at once.</summary>
        public void Prepare()
        {
        }

        public void Start()
        {
            lock (_lock)
            {
                // Android throws IllegalStateException for start() after release(), but this stub
                // still starts a released player.
                if (!_started)
                {
                    _started = true;
                    Device.Record("alarm playing", _source + (Looping ? ", looping" : ""));
                }
            }
        }

        /// <summary>Stops a started player; nothing for one never started; throws once released.</summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_released)
                {
                    throw new Java.Lang.IllegalStateException("stop() called on a released MediaPlayer");
                }
                if (_started)
                {
                    _started = false;
                    Device.Record("alarm stopped", _source);
                }
            }
        }

        /// <summary>Stops the player if started and frees it; again, it does nothing.</summary>
        public void Release()
        {
            lock (_lock)
            {
                if (!_released)
                {
                    Stop();
                    _released = true;
                }
            }
        }
    }
}

namespace Android.Net
{
    public class Uri(string value) : IParcelable
    {
        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// Android's fromFile percent-encodes the path, for example a space as %20, while here the
        /// path is joined as it stands.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => value;
    }
}

namespace Android.OS
{
    public class Bundle;

    public interface IBinder;

    public interface IParcelable;

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>API level 28 (Android 9).</summary>
            public static string Sdk => "28";
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>A folder in the device folder's sdcard/, made only when asked.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(Device.Folder, "sdcard", type));
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }

    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute;
}

namespace Android.Util
{
    /// <summary>Logcat: "E/tag: message" lines in Device.Logcat and logcat.txt.</summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => Write('E', tag, msg, null);

        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Write('E', tag, msg, tr);

        public static int Info(string tag, string msg) => Write('I', tag, msg, null);

        public static int Info(string tag, Java.Lang.Throwable tr, string msg) => Write('I', tag, msg, tr);

        private static int Write(char level, string tag, string msg, Java.Lang.Throwable tr)
        {
            // Only the throwable's message follows the text here, while Android appends its whole
            // stack trace.
            var text = tr == null ? msg : msg + "\n" + tr.Message;
            Device.Log(level, tag, text);
            return text?.Length ?? 0;
        }
    }
}

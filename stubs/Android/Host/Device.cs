// Stand-in for the device and Android's system services behind the app: activity manager,
// window manager (dialogs, toasts), permission state, GPS, camera, logcat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Provider;
using Exception = System.Exception;
using Uri = Android.Net.Uri;

namespace AndroidHost;

/// <summary>
/// Something the phone's user would notice. Kinds: "activity started", "activity finished",
/// "toast", "dialog", "progress", "system prompt", "intent" (to another app), "broadcast",
/// "photo taken", "alarm playing", "alarm stopped", "flashlight on", "flashlight off", "crash".
/// </summary>
public sealed record DeviceEvent(string Kind, string Text, Intent Intent)
{
    /// <summary>The extras of an "intent" or "broadcast" event's intent, as text.</summary>
    public IReadOnlyDictionary<string, string> Extras { get; } =
        Intent?.Extras.ToDictionary(p => p.Key, p => p.Value?.ToString()) ?? new Dictionary<string, string>();

    public override string ToString() =>
        Kind + (Text == "" ? "" : ": " + Text) + string.Concat(Extras.Select(p => $"\n    {p.Key} = {p.Value}"));
}

/// <summary>The system's runtime-permission prompt for the declared, not yet granted Permissions.</summary>
public sealed record PermissionPrompt(Activity Activity, string[] Requested, int Code, IReadOnlyList<string> Permissions)
{
    public override string ToString() =>
        $"Allow the app to use {string.Join(", ", Permissions.Select(p => p.Replace("android.permission.", "")))}? [Allow] [Deny]";
}

public static class Device
{
    private static readonly object _lock = new object();
    private static readonly List<DeviceEvent> _events = new List<DeviceEvent>();
    private static readonly List<string> _logcat = new List<string>();
    private static HashSet<string> _granted;
    private static Type _launcher;

    internal static UiLoop Ui { get; private set; }

    internal static List<Activity> Activities { get; } = new List<Activity>();

    internal static List<Dialog> Dialogs { get; } = new List<Dialog>();

    internal static List<ILocationListener> LocationListeners { get; } = new List<ILocationListener>();

    /// <summary>The GPS fix; null while the GPS is off.</summary>
    internal static Location Fix { get; private set; }

    /// <summary>The device's storage: shared_prefs/, sdcard/, permissions.txt, logcat.txt.</summary>
    public static string Folder { get; private set; }

    public static Activity TopActivity => Activities.LastOrDefault();

    public static Dialog Dialog => Dialogs.LastOrDefault();

    public static PermissionPrompt Prompt { get; private set; }

    /// <summary>True after a crash killed the app, until the next launch.</summary>
    public static bool Stopped => Ui.Dead;

    public static IReadOnlyList<DeviceEvent> Events => Locked(() => _events.ToList());

    /// <summary>Logcat lines ("E/tag: message"), also in logcat.txt.</summary>
    public static IReadOnlyList<string> Logcat => Locked(() => _logcat.ToList());

    /// <summary>Boots the device on a folder for the app whose Resource class is given; no launch.</summary>
    public static void Start(string folder, Type resource)
    {
        Folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(Folder);
        Apk.Load(resource);
        _launcher = resource.Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var granted = Path.Combine(Folder, "permissions.txt");
        _granted = new HashSet<string>(File.Exists(granted) ? File.ReadAllLines(granted) : Array.Empty<string>());
        Application.Context ??= new ProcessContext();
        Ui ??= new UiLoop(Crash);
    }

    public static bool WaitForIdle(TimeSpan timeout) => Ui.WaitForIdle(timeout);

    /// <summary>Kills the app if it runs, wipes its data on a fresh install, starts the MainLauncher.</summary>
    public static void Launch(bool freshInstall = false) => Invoke(() =>
    {
        Kill();
        if (freshInstall)
        {
            Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            _granted.Clear();
        }
        Ui.Dead = false;
        Application.Context.StartActivity(new Intent(Application.Context, _launcher));
        return 0;
    });

    /// <summary>Declared in the manifest and, if dangerous, allowed by the user.</summary>
    public static bool IsGranted(string permission) =>
        Apk.Declares(permission) && (!Apk.Dangerous.Contains(permission) || _granted.Contains(permission));

    internal static T Invoke<T>(Func<T> func) => Ui.Invoke(func);

    internal static void Post(Action action) => Ui.Enqueue(action);

    internal static void Record(string kind, string text, Intent intent = null) =>
        Locked(() => _events.Add(new DeviceEvent(kind, text, intent)));

    internal static void Log(char level, string tag, string message) => Locked(() =>
    {
        var line = $"{level}/{tag ?? "null"}: {message}";
        _logcat.Add(line);
        File.AppendAllText(Path.Combine(Folder, "logcat.txt"), line + "\n");
    });

    /// <summary>An activity of the app is created on the UI thread; another app's intent is recorded.</summary>
    internal static void StartActivity(Intent intent)
    {
        if (intent.Component == null)
        {
            Record("intent", intent.ToString(), intent);
            return;
        }
        Post(() =>
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            Activities.Add(activity);
            Record("activity started", intent.Component.Name);
            activity.Create();
        });
    }

    internal static void Finish(Activity activity) => Post(() =>
    {
        if (!Activities.Remove(activity))
        {
            return;
        }
        Record("activity finished", activity.GetType().Name);
        Dialogs.RemoveAll(d => d.Context == activity);
        if (Prompt?.Activity == activity)
        {
            Prompt = null;
        }
    });

    /// <summary>
    /// One prompt for the declared permissions not yet granted; with none to ask the answer comes
    /// at once. A request while the prompt shows gets empty arrays, as on Android.
    /// </summary>
    internal static void RequestPermissions(Activity activity, string[] permissions, int code)
    {
        var ask = permissions.Where(p => Apk.Declares(p) && !IsGranted(p)).Distinct().ToList();
        if (ask.Count > 0 && Prompt == null)
        {
            Prompt = new PermissionPrompt(activity, permissions, code, ask);
            Record("system prompt", Prompt.ToString());
            return;
        }
        var answered = ask.Count > 0 ? Array.Empty<string>() : permissions;
        Post(() => activity.OnRequestPermissionsResult(code, answered, Results(answered)));
    }

    internal static void AnswerPrompt(bool allow)
    {
        var prompt = Prompt;
        Prompt = null;
        if (allow)
        {
            _granted.UnionWith(prompt.Permissions);
            File.WriteAllLines(Path.Combine(Folder, "permissions.txt"), _granted);
        }
        Post(() => prompt.Activity.OnRequestPermissionsResult(prompt.Code, prompt.Requested, Results(prompt.Requested)));
    }

    /// <summary>Turns the GPS on with a fix, fed to the listeners, or off (null).</summary>
    internal static void SetGps(Location fix)
    {
        Fix = fix;
        foreach (var listener in fix == null ? new List<ILocationListener>() : LocationListeners.ToList())
        {
            Post(() => listener.OnLocationChanged(CopyOfFix()));
        }
    }

    internal static Location CopyOfFix() =>
        Fix == null ? null : new Location(LocationManager.GpsProvider) { Latitude = Fix.Latitude, Longitude = Fix.Longitude };

    /// <summary>
    /// The camera app: refused without the declared CAMERA granted; writes a photo to the
    /// EXTRA_OUTPUT file and returns Ok (Canceled when it cannot write there).
    /// </summary>
    internal static void TakePhoto(Activity activity, Intent intent, int requestCode)
    {
        if (Apk.Declares(Android.Manifest.Permission.Camera) && !IsGranted(Android.Manifest.Permission.Camera))
        {
            throw new Java.Lang.SecurityException($"Permission Denial: starting Intent {{ act={intent.Action} }} with revoked permission android.permission.CAMERA");
        }
        var file = Apk.FileFor(intent.Extras.GetValueOrDefault(MediaStore.ExtraOutput) as Uri);
        Post(() =>
        {
            var ok = file != null && Directory.Exists(Path.GetDirectoryName(file));
            if (ok)
            {
                File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 0xFF, 0xD9 });
                Record("photo taken", file);
            }
            activity.DeliverResult(requestCode, ok ? Result.Ok : Result.Canceled);
        });
    }

    private static Permission[] Results(string[] permissions) =>
        permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();

    private static T Locked<T>(Func<T> func)
    {
        lock (_lock)
        {
            return func();
        }
    }

    private static void Locked(Action action) => Locked(() =>
    {
        action();
        return 0;
    });

    private static void Kill()
    {
        Ui.Reset();
        Ui.Dead = true;
        Activities.Clear();
        Dialogs.Clear();
        LocationListeners.Clear();
        Prompt = null;
    }

    /// <summary>An exception escaped UI work: Android prints it and kills the process.</summary>
    private static void Crash(Exception e)
    {
        Log('E', "AndroidRuntime", $"FATAL EXCEPTION: main\nProcess: {Apk.Package}\n{e}");
        Console.Error.WriteLine($"FATAL EXCEPTION: main\n{e}");
        var frames = (e.StackTrace ?? "").Split('\n').Take(3).Select(f => "\n    " + f.Trim());
        Record("crash", $"FATAL EXCEPTION: main: {e.GetType().FullName}: {e.Message}{string.Concat(frames)}");
        Kill();
    }
}

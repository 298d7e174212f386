// The phone in the user's hand: runs the back-end and Android host stand-ins in this process,
// launches the app, turns command lines into touches and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Locations;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AndroidHost;
using VelvaTec.Server;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace VelvaTec.Handset;

/// <summary>
/// One per process, as the host is. Commands: type &lt;id&gt; &lt;text&gt;, tap &lt;id&gt;, hold &lt;id&gt;,
/// menu &lt;id&gt;, press &lt;label&gt;, back, gps &lt;lat&gt; &lt;lng&gt;, gps off, screen.
/// </summary>
public sealed class Phone
{
    private static string _server;
    private int _seen;

    /// <summary>Boots the phone on the folder (the app is not launched yet).</summary>
    public Phone(string deviceFolder)
    {
        _server ??= BackEnd.Start("http://127.0.0.1:0");
        Environment.SetEnvironmentVariable("VELVATEC_API_URL", _server + "/api/");
        Environment.SetEnvironmentVariable("VELVATEC_GEOCODING_URL", _server + "/maps/api/geocode/json");
        Device.Start(deviceFolder, typeof(VelvaTec.Droid.Resource));
        _seen = Device.Events.Count;
    }

    /// <summary>The back-end stand-in's base address, e.g. http://127.0.0.1:41234.</summary>
    public static string ServerAddress => _server;

    /// <summary>How long a command waits for the app to be idle.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

    public Activity TopActivity => Device.TopActivity;

    public IReadOnlyList<DeviceEvent> Events => Device.Events;

    /// <summary>The dialog on top as "Title - Message [Yes] [No]", or null.</summary>
    public string Dialog => Device.Invoke(() => Device.Dialog?.ToString());

    public PermissionPrompt Prompt => Device.Prompt;

    public IReadOnlyList<string> Logcat => Device.Logcat;

    /// <summary>True after a crash killed the app.</summary>
    public bool Stopped => Device.Stopped;

    public bool IsGranted(string permission) => Device.IsGranted(permission);

    public bool WaitForIdle(TimeSpan timeout) => Device.WaitForIdle(timeout);

    /// <summary>Kills the app if it runs, wipes its data on a fresh install, launches it; returns as Run.</summary>
    public string Launch(bool freshInstall = false)
    {
        Device.WaitForIdle(Timeout);
        Device.Launch(freshInstall);
        return Settle(null);
    }

    /// <summary>Runs one command, waits until the app is idle, returns what is new and the screen.</summary>
    public string Run(string command)
    {
        var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var rest = string.Join(' ', parts.Skip(1));
        var note = Device.Invoke(() => parts.FirstOrDefault() switch
        {
            "screen" => null,
            "back" => Back(),
            "tap" => OnView(rest, v => v.Clickable ? null : "nothing happens", v => v.PerformClick()),
            "hold" => OnView(rest, v => null, v => v.PerformLongClick()),
            "type" when parts.Length > 1 => OnView(parts[1], v => Field(v) == null ? parts[1] + " is not a text field" : null,
                v => Field(v).Text = parts.ElementAtOrDefault(2)),
            "menu" => Menu(rest),
            "press" => Press(rest),
            "gps" => Gps(parts),
            _ => "unknown command: " + command
        });
        return Settle(note == null ? null : "! " + note);
    }

    /// <summary>The activity and title, each visible view with an id, the drawer, dialogs and prompt.</summary>
    public string Screen() => Device.Invoke(() =>
    {
        var activity = Device.TopActivity;
        if (Device.Stopped || activity == null)
        {
            return Device.Stopped ? "[VelvaTec has stopped]" : "[home screen: the app is closed]";
        }
        var screen = new StringBuilder($"{activity.GetType().Name}: {activity.Title}\n");
        Print(activity.Content, screen, "  ");
        foreach (var dialog in Device.Dialogs)
        {
            screen.Append($"  {(dialog is ProgressDialog ? "progress" : "dialog")}: {dialog}\n");
            Print((dialog as AlertDialog)?.View, screen, "    ");
        }
        screen.Append(Device.Prompt == null ? "" : $"  system prompt: {Device.Prompt}\n");
        return screen.ToString().TrimEnd();
    });

    private string Settle(string note)
    {
        var busy = Device.WaitForIdle(Timeout) ? "" : $"! the app is still busy after {Timeout.TotalSeconds} s\n";
        var events = Device.Events;
        var news = string.Concat(events.Skip(_seen).Select(e => "* " + e + "\n"));
        _seen = events.Count;
        return (note == null ? "" : note + "\n") + busy + news + Screen();
    }

    private static string OnView(string name, Func<View, string> refuse, Action<View> act)
    {
        var id = Apk.Id(name);
        var root = (Device.Dialog as AlertDialog)?.View ?? (Device.Dialog == null ? Device.TopActivity?.Content : null);
        var view = id == 0 ? null : root?.FindViewById<View>(id);
        var refusal = id == 0 ? $"no id named '{name}'"
            : view == null ? Blocked() ?? (Device.TopActivity == null ? "no app on the screen" : name + " is not on the screen")
            : !Shown(view) ? name + " is hidden"
            : refuse(view);
        if (refusal == null)
        {
            Device.Post(() => act(view));
        }
        return refusal;
    }

    /// <summary>Opens the drawer and taps the item, as the user does.</summary>
    private static string Menu(string name)
    {
        var nav = All(Device.TopActivity?.Content).OfType<NavigationView>().FirstOrDefault();
        var item = (nav?.Menu as AndroidHost.Menu)?.Items.FirstOrDefault(i => i.ItemId == Apk.Id(name));
        var refusal = Blocked() ?? (nav == null ? "no drawer on the screen" : item == null ? "no drawer item " + name
            : !item.IsVisible ? name + " is hidden" : null);
        if (refusal == null)
        {
            Device.Post(() =>
            {
                (nav.Parent as DrawerLayout)?.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
                nav.Select(item);
            });
        }
        return refusal;
    }

    private static string Press(string label)
    {
        if (Device.Prompt != null)
        {
            var allow = label.Equals("Allow", StringComparison.OrdinalIgnoreCase);
            if (!allow && !label.Equals("Deny", StringComparison.OrdinalIgnoreCase))
            {
                return "the system prompt has [Allow] [Deny]";
            }
            Device.AnswerPrompt(allow);
            return null;
        }
        var dialog = Device.Dialog as AlertDialog;
        var button = dialog?.Buttons.FirstOrDefault(b => b.Label.Equals(label, StringComparison.OrdinalIgnoreCase)).Label;
        if (button == null)
        {
            return $"no dialog button '{label}'";
        }
        Device.Post(() => dialog.Press(button));
        return null;
    }

    /// <summary>Back denies the prompt, cancels a cancelable dialog, or goes to the activity.</summary>
    private static string Back()
    {
        if (Device.Prompt != null)
        {
            Device.AnswerPrompt(false);
        }
        else if (Device.Dialog != null)
        {
            if (!Device.Dialog.Cancelable)
            {
                return "the dialog can't be cancelled";
            }
            Device.Dialog.Dismiss();
        }
        else if (Device.TopActivity is Activity top)
        {
            Device.Post(top.OnBackPressed);
        }
        else
        {
            return "no app on the screen";
        }
        return null;
    }

    private static string Gps(string[] parts)
    {
        if (parts.ElementAtOrDefault(1) == "off")
        {
            Device.SetGps(null);
            return null;
        }
        if (parts.Length < 3 || !double.TryParse(parts[1], CultureInfo.InvariantCulture, out var lat)
            || !double.TryParse(parts[2], CultureInfo.InvariantCulture, out var lng))
        {
            return "gps <lat> <lng> or gps off";
        }
        Device.SetGps(new Location(LocationManager.GpsProvider) { Latitude = lat, Longitude = lng });
        return null;
    }

    private static string Blocked() => Device.Prompt != null ? "the system prompt is in the way"
        : Device.Dialog != null ? "a dialog is in the way: " + Device.Dialog : null;

    private static EditText Field(View view) => view as EditText ?? (view as TextInputLayout)?.EditText;

    private static bool Shown(View view) => view == null || (view.Visibility == ViewStates.Visible && Shown(view.Parent));

    private static IEnumerable<View> All(View view) => view == null ? []
        : (view as ViewGroup)?.Children.SelectMany(All).Prepend(view) ?? [view];

    private static void Print(View view, StringBuilder screen, string indent)
    {
        if (view == null || view.Visibility != ViewStates.Visible)
        {
            return;
        }
        var colour = view.Background is { } c ? $" ({c})" : "";
        var line = view switch
        {
            Toolbar t => $"{(t.Toggle == null ? "" : t.Toggle.DrawerIndicatorEnabled ? "[menu] " : "[up] ")}{t.Owner?.Title}{colour}",
            TextInputLayout til => Text(til.EditText) + (til.Error == null ? "" : $"  (error: {til.Error})"),
            TextView text => Text(text),
            FloatingActionButton fab => $"(floating button{(fab.BackgroundTintList == null ? "" : " " + new Android.Graphics.Color(fab.BackgroundTintList.DefaultColor))})",
            ViewGroup => null,
            _ => ""
        };
        if (Apk.IdName(view.Id) is string name && line != null)
        {
            screen.Append($"{indent}{name}: {line.Replace("\n", "\n" + indent + "  ")}\n");
        }
        if (view is NavigationView nav)
        {
            var header = nav.GetHeaderView(0);
            screen.Append($"{indent}drawer ({((nav.Parent as DrawerLayout)?.Open == true ? "open" : "closed")}{(header?.Background is { } h ? $", header {h}" : "")}):\n");
            Print(header, screen, indent + "  ");
            foreach (var item in ((AndroidHost.Menu)nav.Menu).Items.Where(i => i.IsVisible))
            {
                screen.Append($"{indent}  {(item.IsChecked ? "[x]" : "[ ]")} {Apk.IdName(item.ItemId)}: {item.Title}\n");
            }
        }
        else if (view is ViewGroup group and not TextInputLayout)
        {
            group.Children.ForEach(child => Print(child, screen, indent));
        }
    }

    private static string Text(TextView view) => view == null ? ""
        : view.Text.Length == 0 && view.Hint != null ? $"[{view.Hint}]"
        : view.Password ? new string('*', view.Text.Length) : view.Text;
}

// Stand-in for Mono.Android's Android.App: Activity, Application.Context, [Activity], dialogs.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using AndroidHost;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string Label { get; set; }

    public bool MainLauncher { get; set; }

    public string Theme { get; set; }
}

public static class Application
{
    /// <summary>Set by the host when the device boots.</summary>
    public static Context Context { get; internal set; }
}

public enum Result
{
    Canceled = 0,
    Ok = -1
}

[Flags]
public enum PopBackStackFlags
{
    Inclusive = 1
}

public enum FragmentTransit
{
    FragmentOpen = 4097
}

public enum ProgressDialogStyle
{
    Spinner = 0,
    Horizontal = 1
}

/// <summary>Created by the host on the UI thread, which then calls OnCreate(null).</summary>
public class Activity : Context
{
    private Window _window;
    private string _title;

    public string Title
    {
        get => _title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? GetType().Name;
        set => _title = value;
    }

    internal View Content => _window;

    public void SetContentView(int layoutResID)
    {
        _window = new Window();
        _window.AddView(Apk.InflateLayout(layoutResID));
    }

    public View FindViewById(int id) => _window?.FindViewById<View>(id);

    public T FindViewById<T>(int id) where T : View => _window?.FindViewById<T>(id);

    /// <summary>Runs the action at once on the UI thread; from another thread, posts it there.</summary>
    public void RunOnUiThread(Action action)
    {
        if (Device.Ui.IsCurrent)
        {
            action();
        }
        else
        {
            Device.Post(action);
        }
    }

    /// <summary>Takes the activity off the stack after the current UI work.</summary>
    public void Finish() => Device.Finish(this);

    /// <summary>The camera for MediaStore.ActionImageCapture; else as StartActivity.</summary>
    public void StartActivityForResult(Intent intent, int requestCode)
    {
        if (intent.Action == MediaStore.ActionImageCapture)
        {
            Device.TakePhoto(this, intent, requestCode);
        }
        else
        {
            StartActivity(intent);
        }
    }

    public virtual void OnBackPressed() => Finish();

    public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

    public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
    }

    protected virtual void OnCreate(Bundle savedInstanceState)
    {
    }

    protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
    }

    internal void Create() => OnCreate(null);

    internal void DeliverResult(int requestCode, Result resultCode) => OnActivityResult(requestCode, resultCode, null);
}

/// <summary>Stays on screen until dismissed or a button of it is pressed.</summary>
public class Dialog(Context context)
{
    internal Context Context => context;

    internal string Title { get; set; }

    internal string Message { get; set; }

    /// <summary>Whether Back cancels it.</summary>
    internal bool Cancelable { get; set; } = true;

    public void Show()
    {
        if (!Device.Dialogs.Contains(this))
        {
            Device.Dialogs.Add(this);
            Device.Record(this is ProgressDialog ? "progress" : "dialog", ToString());
        }
    }

    public void Dismiss() => Device.Dialogs.Remove(this);

    public override string ToString() => string.Join(" - ", new[] { Title, Message }.Where(s => !string.IsNullOrEmpty(s)));
}

public class ProgressDialog(Context context) : Dialog(context)
{
    public void SetCancelable(bool flag) => Cancelable = flag;

    public void SetTitle(string title) => Title = title;

    public void SetMessage(string message) => Message = message;

    /// <summary>The phone shows any style as its message.</summary>
    public void SetProgressStyle(ProgressDialogStyle style)
    {
    }
}

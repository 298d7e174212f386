// Stand-in for Mono.Android's Android.Content, .PM and .Res: Context, Intent, shared
// preferences, permission results, assets, colour lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using AndroidHost;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class Context
    {
        public Context ApplicationContext => App.Application.Context;

        public AssetManager Assets { get; } = new AssetManager();

        public PackageManager PackageManager { get; } = new PackageManager();

        public string GetString(int resId) => Apk.GetString(resId);

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        /// <summary>From any thread: the app's activity is created on the UI thread; another app's intent is recorded.</summary>
        public void StartActivity(Intent intent) => Device.StartActivity(intent);

        /// <summary>
        /// Only Device.Record gets the intent here, while Android delivers it to any matching
        /// broadcast receivers.
        /// </summary>
        public void SendBroadcast(Intent intent) => Device.Record("broadcast", intent.ToString(), intent);
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ExtraStream = "android.intent.extra.STREAM";

        /// <summary>
        /// The context is ignored and only the class is kept, while Android builds a component name
        /// from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) => Component = type;

        public Intent(string action, Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Uri Data { get; private set; }

        public string Type { get; private set; }

        /// <summary>The app's activity class it starts; null for another app.</summary>
        internal Type Component { get; }

        internal Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent SetData(Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        /// <summary>The phone has a camera app and no other that the app asks for.</summary>
        public ComponentName ResolveActivity(PackageManager pm) => Action == MediaStore.ActionImageCapture ? new ComponentName() : null;

        /// <summary>
        /// Android's Intent.toString gives "Intent { act=... dat=... }", while this joins the class
        /// name or action, the data and the type with spaces.
        /// </summary>
        public override string ToString() => string.Join(" ", new[] { Component?.Name ?? Action, Data?.ToString(), Type }.Where(s => s != null));

        private Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }
    }

    public sealed class ComponentName;

    public class DialogClickEventArgs(int which) : EventArgs
    {
        /// <summary>-1 positive, -2 negative, -3 neutral.</summary>
        public int Which => which;
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Clear();

        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageManager;
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        /// <summary>Assets/&lt;fileName&gt; of the build output.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = System.IO.Path.Combine(Apk.BaseDir, "Assets", fileName);
            return File.Exists(path) ? new AssetFileDescriptor(path) : throw new Java.IO.FileNotFoundException(fileName);
        }
    }

    public class AssetFileDescriptor(string path)
    {
        public Java.IO.FileDescriptor FileDescriptor { get; } = new Java.IO.FileDescriptor(path);

        /// <summary>
        /// This is always 0 here because the asset is a file of its own, while on Android the
        /// offset points into the APK.
        /// </summary>
        public long StartOffset => 0;

        public long Length { get; } = new FileInfo(path).Length;

        /// <summary>The player keeps its own copy of the data; nothing to free here.</summary>
        public void Close()
        {
        }
    }

    public class ColorStateList(Color color)
    {
        public int DefaultColor => color.ToArgb();

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }

    public class Resources
    {
        public class NotFoundException(string message) : Java.Lang.Throwable(message);
    }
}

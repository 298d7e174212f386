// Stand-in for Android's framework classes behind the interfaces the app uses: the application
// context, SharedPreferencesImpl, MenuBuilder/MenuItemImpl and the activity window.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace AndroidHost;

/// <summary>
/// Backs the app's context, preferences, menus and activity window. Preferences go to a JSON file
/// under shared_prefs/ that every get rereads and Commit rewrites, and menu items read from XML
/// share one list, so checking one clears the rest.
/// </summary>
internal sealed class ProcessContext : Context;

/// <summary>The root of an activity's views; views under it have a window token.</summary>
internal sealed class Window : ViewGroup
{
    public IBinder Token { get; } = new Binder();

    private sealed class Binder : IBinder;
}

/// <summary>One JSON file per name under shared_prefs/, read on every get; Commit clears first, then puts.</summary>
internal sealed class SharedPreferences(string name) : ISharedPreferences
{
    private static readonly object _lock = new object();
    private readonly string _file = Path.Combine(Device.Folder, "shared_prefs", name + ".json");

    /// <summary>
    /// A stored non-string value makes GetString throw InvalidOperationException, where Android
    /// throws ClassCastException.
    /// </summary>
    public string GetString(string key, string defValue) => Load().TryGetValue(key, out var v) ? v.GetString() : defValue;

    public bool GetBoolean(string key, bool defValue) => Load().TryGetValue(key, out var v) ? v.GetBoolean() : defValue;

    public ISharedPreferencesEditor Edit() => new Editor(this);

    private Dictionary<string, JsonElement> Load()
    {
        lock (_lock)
        {
            return File.Exists(_file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file))
                : new Dictionary<string, JsonElement>();
        }
    }

    private sealed class Editor(SharedPreferences prefs) : ISharedPreferencesEditor
    {
        private readonly Dictionary<string, object> _puts = new Dictionary<string, object>();
        private bool _clear;

        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

        public ISharedPreferencesEditor Clear()
        {
            _clear = true;
            return this;
        }

        /// <summary>Writes synchronously; false when the file cannot be written.</summary>
        public bool Commit()
        {
            lock (_lock)
            {
                var map = _clear ? new Dictionary<string, JsonElement>() : prefs.Load();
                foreach (var (key, value) in _puts)
                {
                    map.Remove(key);
                    if (value != null)
                    {
                        map[key] = JsonSerializer.SerializeToElement(value);
                    }
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs._file));
                    File.WriteAllText(prefs._file, JsonSerializer.Serialize(map));
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }
        }

        private ISharedPreferencesEditor Put(string key, object value)
        {
            _puts[key] = value;
            return this;
        }
    }
}

/// <summary>A menu read from Resources/menu (items in groups or submenus, flattened).</summary>
internal sealed class Menu : IMenu
{
    public Menu(IEnumerable<XElement> items) => Items = items.Select(e => new MenuItem(this, e)).ToList();

    public List<MenuItem> Items { get; }

    public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
}

/// <summary>A menu item; checking one unchecks the others, as NavigationView shows one.</summary>
internal sealed class MenuItem : IMenuItem
{
    private readonly Menu _menu;

    public MenuItem(Menu menu, XElement e)
    {
        _menu = menu;
        var group = e.Parent?.Name.LocalName == "group" ? e.Parent : null;
        ItemId = Apk.IdOf(Apk.Attr(e, "id"));
        Title = Apk.Text(Apk.Attr(e, "title"));
        IsVisible = Apk.Attr(e, "visible") != "false" && (group == null || Apk.Attr(group, "visible") != "false");
        IsChecked = Apk.Attr(e, "checked") == "true";
        Checkable = Apk.Attr(e, "checkable") == "true" || (group != null && Apk.Attr(group, "checkableBehavior") is "single" or "all");
    }

    public int ItemId { get; }

    public string Title { get; }

    public bool Checkable { get; }

    public bool IsChecked { get; private set; }

    public bool IsVisible { get; private set; }

    public IMenuItem SetChecked(bool @checked)
    {
        if (@checked)
        {
            // Every item in the menu is unchecked, whereas Android clears only the other items of
            // the same exclusive checkable group.
            _menu.Items.ForEach(i => i.IsChecked = false);
        }
        IsChecked = @checked;
        return this;
    }

    public IMenuItem SetVisible(bool visible)
    {
        IsVisible = visible;
        return this;
    }
}

// Stand-in for the APK's compiled resources and manifest: reads the app's Resources/ and
// AndroidManifest.xml from the build output and maps names to Resource.designer.cs constants.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Uri = Android.Net.Uri;

namespace AndroidHost;

/// <summary>
/// Reads the app's Resource constants, strings.xml and manifest into static maps when Load runs,
/// and every other member reads those maps, so Load has to come first. Layouts inflate by turning
/// each XML element into a view and recursing into its children, and FileProvider Uris map between
/// content paths and files under the device folder.
/// </summary>
internal static class Apk
{
    private const string Tools = "http://schemas.android.com/tools";
    private static Dictionary<string, int> _ids, _layouts, _strings;
    private static Dictionary<string, string> _values;
    private static XElement _manifest;

    public static string BaseDir => AppContext.BaseDirectory;

    /// <summary>Dangerous permissions: granted only through the runtime prompt.</summary>
    public static readonly HashSet<string> Dangerous = new[]
    {
        "CAMERA", "ACCESS_FINE_LOCATION", "ACCESS_COARSE_LOCATION", "READ_EXTERNAL_STORAGE", "WRITE_EXTERNAL_STORAGE"
    }.Select(p => "android.permission." + p).ToHashSet();

    public static string Package => (string)_manifest.Attribute("package");

    public static void Load(Type resource)
    {
        _ids = Constants(resource, "Id");
        _layouts = Constants(resource, "Layout");
        _strings = Constants(resource, "String");
        var strings = Path.Combine(BaseDir, "Resources", "values", "strings.xml");
        _values = File.Exists(strings)
            ? XDocument.Load(strings).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'"))
            : new Dictionary<string, string>();
        var manifest = Path.Combine(BaseDir, "Properties", "AndroidManifest.xml");
        _manifest = File.Exists(manifest) ? XDocument.Load(manifest).Root : new XElement("manifest");
    }

    public static int Id(string name) => _ids.GetValueOrDefault(name);

    public static string IdName(int id) => _ids.FirstOrDefault(p => p.Value == id).Key;

    public static string GetString(int id) =>
        _values.GetValueOrDefault(_strings.FirstOrDefault(p => p.Value == id).Key ?? "")
        ?? throw new Resources.NotFoundException($"String resource ID #0x{id:x}");

    /// <summary>Resources/layout/&lt;name&gt;.xml for a Resource.Layout constant; fails loudly without one.</summary>
    public static View InflateLayout(int id) =>
        Inflate("@layout/" + (_layouts.FirstOrDefault(p => p.Value == id).Key
            ?? throw new Resources.NotFoundException($"Resource ID #0x{id:x} is no layout of Resource.Layout")));

    public static bool Declares(string permission) =>
        _manifest.Elements("uses-permission").Any(e => Attr(e, "name") == permission);

    /// <summary>FileProvider's content Uri for a file under a root of a declared authority; else throws.</summary>
    public static Uri UriFor(string authority, string path)
    {
        var roots = ProviderRoots(authority)
            ?? throw new IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
        path = Path.GetFullPath(path);
        var root = roots.Where(r => path.StartsWith(r.Dir + "/")).OrderByDescending(r => r.Dir.Length).FirstOrDefault();
        if (root.Name == null)
        {
            throw new IllegalArgumentException("Failed to find configured root that contains " + path);
        }
        var segments = new[] { authority, root.Name }.Concat(path.Substring(root.Dir.Length + 1).Split('/'));
        return Uri.Parse("content://" + string.Join("/", segments.Select(System.Uri.EscapeDataString)));
    }

    /// <summary>The file behind a FileProvider content Uri, or null.</summary>
    public static string FileFor(Uri uri)
    {
        var value = uri?.ToString() ?? "";
        var parts = value.StartsWith("content://") ? value.Substring(10).Split('/').Select(System.Uri.UnescapeDataString).ToArray() : null;
        var root = parts?.Length > 2 ? ProviderRoots(parts[0])?.FirstOrDefault(r => r.Name == parts[1]) : null;
        return root?.Dir == null ? null : Path.Combine(parts.Skip(2).Prepend(root.Value.Dir).ToArray());
    }

    /// <summary>The roots (name, folder) in the file_paths of the provider declaring the authority.</summary>
    private static List<(string Name, string Dir)> ProviderRoots(string authority)
    {
        var paths = _manifest.Descendants("provider")
            .FirstOrDefault(p => (Attr(p, "authorities") ?? "").Split(';').Contains(authority))
            ?.Elements("meta-data").Select(m => Attr(m, "resource")).FirstOrDefault(r => r != null);
        // Every root tag other than files-path maps to sdcard/, whereas Android puts cache-path
        // roots under the app's cache folder.
        return paths == null ? null : Load(paths).Elements().Select(e => (Attr(e, "name"), Path.GetFullPath(Path.Combine(
            Device.Folder, e.Name.LocalName == "files-path" ? "data/files" : "sdcard", Attr(e, "path") ?? "")))).ToList();
    }

    /// <summary>Resources/&lt;kind&gt;/&lt;name&gt;.xml for "@kind/name"; a missing file fails loudly.</summary>
    private static XElement Load(string reference)
    {
        var parts = reference.TrimStart('@').Split('/');
        var file = Path.Combine(BaseDir, "Resources", parts[0], parts[1] + ".xml");
        return File.Exists(file) ? XDocument.Load(file).Root : throw new Resources.NotFoundException($"{reference}: no {file}");
    }

    private static View Inflate(string reference) => Build(Load(reference));

    /// <summary>A view for the element's class name (unknown ones are plain ViewGroups) and its children.</summary>
    private static View Build(XElement e)
    {
        var name = e.Name.LocalName.Substring(e.Name.LocalName.LastIndexOf('.') + 1);
        // An unknown class name becomes a plain ViewGroup here, whereas Android's LayoutInflater
        // throws an InflateException.
        View view = name switch
        {
            "DrawerLayout" => new DrawerLayout(),
            "NavigationView" => new NavigationView(),
            "Toolbar" => new Toolbar(),
            "FloatingActionButton" => new FloatingActionButton(),
            "TextInputLayout" => new TextInputLayout(),
            _ when name.EndsWith("EditText") => new EditText(),
            _ when name.EndsWith("Button") => new Button(),
            _ when name.EndsWith("TextView") => new TextView(),
            _ => new ViewGroup()
        };
        // Framework ids such as @android:id/list are skipped, so the view keeps NoId, unlike
        // Android, which gives it the android.R.id value.
        if (Attr(e, "id") is string id && !id.StartsWith("@android:"))
        {
            view.Id = IdOf(id);
        }
        view.Visibility = Attr(e, "visibility") switch
        {
            "gone" => ViewStates.Gone,
            "invisible" => ViewStates.Invisible,
            _ => ViewStates.Visible
        };
        if (view is TextView text)
        {
            text.Text = Text(Attr(e, "text"));
            text.Hint = Text(Attr(e, "hint"));
            text.Password = Attr(e, "inputType")?.Contains("Password") == true;
        }
        if (view is NavigationView nav)
        {
            if (Attr(e, "headerLayout") is string header)
            {
                nav.AddView(Inflate(header));
            }
            nav.Menu = new Menu(Attr(e, "menu") is string menu ? Load(menu).Descendants("item") : Enumerable.Empty<XElement>());
        }
        foreach (var child in e.Elements())
        {
            ((ViewGroup)view).AddView(Build(child));
        }
        return view;
    }

    /// <summary>The Resource.Id constant of "@+id/name"; one that Resource.Id lacks fails loudly.</summary>
    public static int IdOf(string reference)
    {
        var name = reference.Substring(reference.IndexOf('/') + 1);
        return _ids.TryGetValue(name, out var value)
            ? value
            : throw new InvalidOperationException($"The resources name {reference}, which Resource.Id lacks");
    }

    /// <summary>An attribute by local name, in any namespace but tools:.</summary>
    public static string Attr(XElement e, string name) =>
        e.Attributes().FirstOrDefault(a => a.Name.LocalName == name && a.Name.NamespaceName != Tools)?.Value;

    /// <summary>"@string/x" from strings.xml, else the literal text.</summary>
    public static string Text(string value) => value?.StartsWith("@string/") == true
        ? _values.GetValueOrDefault(value.Substring(8)) ?? throw new Resources.NotFoundException(value)
        : value;

    private static Dictionary<string, int> Constants(Type resource, string kind) =>
        resource.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null))
        ?? new Dictionary<string, int>();
}

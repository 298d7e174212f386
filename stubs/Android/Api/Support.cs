// Stand-in for the Xamarin.Android.Support libraries (design, v4, v7 appcompat): drawer,
// navigation view, toolbar, buttons, fields, fragments, compat helpers, FileProvider, dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AndroidHost;

namespace Android.Support.Design.Widget
{
    /// <summary>The drawer's content: header views (app:headerLayout) and a menu (app:menu).</summary>
    public class NavigationView : ViewGroup
    {
        private IOnNavigationItemSelectedListener _listener;

        public IMenu Menu { get; internal set; }

        public View GetHeaderView(int index) => Children.ElementAtOrDefault(index);

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _listener = listener;

        /// <summary>A tap on an item: if the listener returns true, a checkable item is checked.</summary>
        internal void Select(MenuItem item)
        {
            if (_listener?.OnNavigationItemSelected(item) == true && item.Checkable)
            {
                item.SetChecked(true);
            }
        }

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }
    }

    public class FloatingActionButton : View
    {
        public ColorStateList BackgroundTintList { get; set; }

        public void Show() => Visibility = ViewStates.Visible;

        public void Hide() => Visibility = ViewStates.Gone;
    }

    public class TextInputLayout : ViewGroup
    {
        public EditText EditText => Children.OfType<EditText>().FirstOrDefault();

        /// <summary>Shown under the field; null shows none.</summary>
        public string Error { get; set; }
    }
}

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment
    {
        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        /// <summary>The view OnCreateView gave, while it is in its container.</summary>
        internal View Root { get; set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager _fragments;

        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this);
    }

    /// <summary>
    /// Commits and pops run after the current UI work, in order, as on Android: right after
    /// PopBackStack() the count still includes the entry being popped.
    /// </summary>
    public class FragmentManager(FragmentActivity activity)
    {
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private readonly Dictionary<int, Fragment> _shown = new Dictionary<int, Fragment>();

        public event EventHandler BackStackChanged;

        public int BackStackEntryCount => _backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public void PopBackStack() => PopBackStack(null, 0);

        /// <summary>Pops above the last entry named so (it too if Inclusive); null: the top one, or all if Inclusive.</summary>
        public void PopBackStack(string name, int flags) => Device.Post(() =>
        {
            var inclusive = (flags & (int)Android.App.PopBackStackFlags.Inclusive) != 0;
            var index = name == null ? (inclusive ? 0 : _backStack.Count - 1) : _backStack.FindLastIndex(t => t.Name == name);
            var keep = name == null || index < 0 || inclusive ? index : index + 1;
            if (keep < 0 || keep >= _backStack.Count)
            {
                return;
            }
            while (_backStack.Count > keep)
            {
                var top = _backStack[^1];
                _backStack.Remove(top);
                top.Ops.Reverse();
                top.Ops.ForEach(op => Show(op.Container, op.Old));
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
        });

        internal void Execute(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                op.Old = _shown.GetValueOrDefault(op.Container);
                Show(op.Container, op.New);
            }
            if (transaction.AddedToBackStack)
            {
                _backStack.Add(transaction);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Takes the container's fragment view out and puts the fragment's new view in.</summary>
        private void Show(int containerId, Fragment fragment)
        {
            var container = activity.FindViewById(containerId) as ViewGroup
                ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{containerId:x} ({Apk.IdName(containerId)}) for fragment {fragment?.GetType().Name}");
            if (_shown.GetValueOrDefault(containerId)?.Root is View old)
            {
                container.RemoveView(old);
            }
            _shown[containerId] = fragment;
            if (fragment != null)
            {
                fragment.Activity = activity;
                fragment.Root = fragment.OnCreateView(new LayoutInflater(), container, null);
                if (fragment.Root != null)
                {
                    container.AddView(fragment.Root);
                }
            }
        }
    }

    public class FragmentTransaction(FragmentManager manager)
    {
        public const int TransitFragmentOpen = 4097;

        internal List<Op> Ops { get; } = new List<Op>();

        internal bool AddedToBackStack { get; private set; }

        internal string Name { get; private set; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add(new Op { Container = containerViewId, New = fragment });
            return this;
        }

        /// <summary>Only an animation on Android.</summary>
        public FragmentTransaction SetTransition(int transit) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>Runs the transaction after the current UI work.</summary>
        public int Commit()
        {
            Device.Post(() => manager.Execute(this));
            return AddedToBackStack ? manager.BackStackEntryCount : -1;
        }

        internal sealed class Op
        {
            public int Container;
            public Fragment New;
            public Fragment Old;
        }
    }

    public class ActivityCompat : V4.Content.ContextCompat
    {
        /// <summary>The system prompt for what is not yet granted; the answer goes to OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            Device.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Device.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }

    public class FileProvider
    {
        /// <summary>content://authority/root/path for a file under a root of the authority's file_paths; else throws.</summary>
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Apk.UriFor(authority, file.AbsolutePath);
    }
}

namespace Android.Support.V4.View
{
    public class GravityCompat
    {
        public const int Start = 8388611;
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>One drawer, at the start edge.</summary>
    public class DrawerLayout : ViewGroup
    {
        internal bool Open { get; set; }

        /// <summary>The toggle listens only to animate its icon.</summary>
        public void AddDrawerListener(IDrawerListener listener)
        {
        }

        public bool IsDrawerOpen(int drawerGravity) => Open;

        public void OpenDrawer(int gravity) => Open = true;

        public void CloseDrawer(int gravity) => Open = false;

        public interface IDrawerListener;
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>Shows its activity's title and the drawer toggle's icon; a tap is on that icon.</summary>
    public class Toolbar : ViewGroup
    {
        internal Android.App.Activity Owner { get; set; }

        internal ActionBarDrawerToggle Toggle { get; set; }

        internal override bool Clickable => Toggle != null;

        internal override void PerformClick() => Toggle?.NavigationClick();
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V7.Widget;

    public class AppCompatActivity : V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar();
            toolbar?.Owner = this;
        }
    }

    /// <summary>The phone's toolbar always shows the title and the toggle's icon.</summary>
    public class ActionBar
    {
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
        }
    }

    /// <summary>
    /// The toolbar's icon: the drawer icon opens or closes the drawer; with the indicator off it
    /// is an up arrow, whose click goes to ToolbarNavigationClickListener with a view of id -1.
    /// </summary>
    public class ActionBarDrawerToggle : DrawerLayout.IDrawerListener
    {
        private readonly DrawerLayout _drawer;

        public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawer = drawerLayout;
            toolbar?.Toggle = this;
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        public View.IOnClickListener ToolbarNavigationClickListener { get; set; }

        /// <summary>The phone draws the icon from DrawerIndicatorEnabled.</summary>
        public void SyncState()
        {
        }

        internal void NavigationClick()
        {
            if (!DrawerIndicatorEnabled)
            {
                ToolbarNavigationClickListener?.OnClick(new View());
            }
            else
            {
                _drawer.Open = !_drawer.Open;
            }
        }
    }

    public class AlertDialog(Context context) : Android.App.Dialog(context)
    {
        /// <summary>The body SetView gave.</summary>
        internal View View { get; private set; }

        internal List<(string Label, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new();

        /// <summary>The dialog goes, then the button's handler runs.</summary>
        internal void Press(string label)
        {
            var button = Buttons.First(b => b.Label == label);
            Dismiss();
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
        }

        public override string ToString() => base.ToString() + string.Concat(Buttons.Select(b => $" [{b.Label}]"));

        public class Builder(Context context)
        {
            private readonly AlertDialog _dialog = new AlertDialog(context);

            public Builder SetTitle(string title) => With(() => _dialog.Title = title);

            public Builder SetMessage(string message) => With(() => _dialog.Message = message);

            public Builder SetView(View view) => With(() => _dialog.View = view);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -3, handler);

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            private Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler) => With(() =>
            {
                _dialog.Buttons.RemoveAll(b => b.Which == which);
                _dialog.Buttons.Add((text, which, handler));
            });

            private Builder With(Action change)
            {
                change();
                return this;
            }
        }
    }
}

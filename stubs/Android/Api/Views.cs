// Stand-in for Mono.Android's Android.Views, .InputMethods and Android.Widget: the view tree
// that layouts inflate into, menus, the keyboard, text views, buttons and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidHost;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        private IOnLongClickListener _longClick;

        public const int NoId = -1;

        /// <summary>NoId unless the layout gives one.</summary>
        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public ViewGroup Parent { get; internal set; }

        /// <summary>Null unless the view is in an activity's window.</summary>
        public IBinder WindowToken => Parent?.WindowToken ?? (this as Window)?.Token;

        internal Color? Background { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => Background = color;

        public void SetOnLongClickListener(IOnLongClickListener l) => _longClick = l;

        /// <summary>This view or the first descendant with the id, or null.</summary>
        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>Whether a tap does anything.</summary>
        internal virtual bool Clickable => Click != null;

        internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        /// <summary>Unless the long-click listener consumes the press, the release is a click.</summary>
        internal void PerformLongClick()
        {
            if (_longClick?.OnLongClick(this) != true)
            {
                PerformClick();
            }
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }
    }

    public class ViewGroup : View
    {
        internal List<View> Children { get; } = new List<View>();

        internal void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        internal void RemoveView(View child)
        {
            child.Parent = null;
            Children.Remove(child);
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class LayoutInflater
    {
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Apk.InflateLayout(resource);
            if (root == null || !attachToRoot)
            {
                return view;
            }
            root.AddView(view);
            return root;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        bool IsChecked { get; }

        bool IsVisible { get; }

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetVisible(bool visible);
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager
    {
        public static InputMethodManager FromContext(Context context) => new InputMethodManager();

        /// <summary>The phone shows no keyboard: true for a window's token.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        private string _text = "";

        /// <summary>Never null, as setText(null) shows "".</summary>
        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        internal string Hint { get; set; }

        /// <summary>inputType="textPassword": the screen shows stars.</summary>
        internal bool Password { get; set; }
    }

    public class EditText : TextView;

    public class Button : TextView;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        private string _text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show() => Device.Record("toast", _text);
    }
}

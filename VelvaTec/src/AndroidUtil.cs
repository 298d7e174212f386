using Android.Content;
using Android.Views.InputMethods;

namespace VelvaTec
{
    public static class AndroidUtil
    {
        /// <summary>
        /// Hides the keyboard from the current view.
        /// </summary>
        /// <param name="context">Context of the app.</param>
        /// <param name="view">Current view.</param>
        public static void HideKeyboard(this Context context, Android.Views.View view)
        {
            // Passing a view without a window token leaves the keyboard open; the view must be
            // attached to a window.
            InputMethodManager imm = InputMethodManager.FromContext(context);
            imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }
    }
}

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;

namespace VelvaTec.Droid
{
    /// <summary>
    /// Extension that shows a dialog using the existing Context and info given.
    /// </summary>
    public static class DialogHelper
    {
        /// <summary>
        /// The dialog is already showing when it is returned, so the caller must dismiss it.
        /// </summary>
        public static ProgressDialog ProgressDialog(this Context context, string title = null, string message = null, ProgressDialogStyle style = ProgressDialogStyle.Spinner, bool cancelable = false)
        {
            var progressDialog = new ProgressDialog(context);
            progressDialog.SetCancelable(cancelable);
            progressDialog.SetTitle(title);
            progressDialog.SetMessage(message);
            progressDialog.SetProgressStyle(style);
            progressDialog.Show();
            return progressDialog;
        }

        /// <summary>
        /// Shows a dialog to the user.
        /// </summary>
        /// <param name="context">Current Context of the app.</param>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="message">The message of the dialog.</param>
        /// <param name="positiveButton">The positive Button to show.</param>
        /// <param name="positiveButtonAction">The positive buttons Action.</param>
        /// <param name="negativeButton">The negative Button to show.</param>
        /// <param name="negativeButtonAction">The negative buttons Action.</param>
        /// <param name="neutralButton">The neutral Button to show.</param>
        /// <param name="neutralButtonAction">The neutral buttons Action.</param>
        public static Android.Support.V7.App.AlertDialog AlertDialog(this Context context, string title, string message = null, View view = null, string positiveButton = null, Action positiveButtonAction = null, string negativeButton = null, Action negativeButtonAction = null, string neutralButton = null, Action neutralButtonAction = null)
        {
            var dialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(context).SetTitle(title);

            // The builder is created before this check, so a missing message or view throws after
            // the builder exists but before anything is shown.
            if (string.IsNullOrEmpty(message) && view == null)
            {
                throw new ArgumentNullException("message/view", "The message and view both cannot be null");
            }
            // When both are given the message wins and the view is ignored.
            if (!string.IsNullOrEmpty(message))
            {
                dialogBuilder.SetMessage(message);
            }
            else if (view != null)
            {
                dialogBuilder.SetView(view);
            }
            // A button appears only when its label is non-empty; an action without a label is
            // dropped.
            if (!string.IsNullOrEmpty(positiveButton))
            {
                // A null action still gets a button that simply closes the dialog.
                if (positiveButtonAction == null)
                    positiveButtonAction = () => { };
                dialogBuilder.SetPositiveButton(positiveButton, (sender, args) => { positiveButtonAction(); });
            }
            if (!string.IsNullOrEmpty(negativeButton))
            {
                if (negativeButtonAction == null)
                    negativeButtonAction = () => { };
                dialogBuilder.SetNegativeButton(negativeButton, (sender, args) => { negativeButtonAction(); });
            }
            if (!string.IsNullOrEmpty(neutralButton))
            {
                if (neutralButtonAction == null)
                    neutralButtonAction = () => { };
                dialogBuilder.SetNeutralButton(neutralButton, (sender, args) => { neutralButtonAction(); });
            }
            // Show builds and displays the dialog in one step, so the caller receives a dialog
            // that is already visible.
            return dialogBuilder.Show();
        }
    }
}

/*
 * Sends the entered username and password to the auth service and routes by the reply. On success
 * it opens the agent or client home screen and closes itself. On failure it flags the input fields
 * for a "Bad login" reply, or else shows the server's message. A separate link opens the
 * forgot-password page.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using VelvaTec.Domain.Models;
using VelvaTec.Mobile.Shared.Services;

namespace VelvaTec.Droid.Activities
{
    [Activity(Label = "Login", Theme = "@style/AppTheme.NoActionBar")]
    public class LoginActivity : Activity
    {
        /// <summary>
        /// Names both this screen's logger and the log source.
        /// </summary>
        private const string Tag = "LoginActivity";
        private IAuthService _authService;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);

            Initialize();
        }

        private void Initialize()
        {
            var usernameLayout = FindViewById<TextInputLayout>(Resource.Id.tilUsername);
            var passwordLayout = FindViewById<TextInputLayout>(Resource.Id.tilPassword);
            var loginButton = FindViewById<Button>(Resource.Id.btnLogin);
            var forgotPassword = FindViewById<TextView>(Resource.Id.btnForgotPassword);
            // AuthService receives the shared Cache; a successful login is expected to fill in the
            // Agent or Client that the home screens read.
            _authService = new AuthService(Cache.Instance, AndroidLogger.Create(Tag));
            loginButton.Click += async (sender, args) =>
            {
                // The progress dialog stays up while LoginAsync is awaited on the UI thread, and
                // it is dismissed before the reply is read.
                var progress = DialogHelper.ProgressDialog(this, null, "Logging in...");
                var loginResponse = await _authService.LoginAsync(new LoginModel()
                {
                    Username = usernameLayout.EditText.Text,
                    Password = passwordLayout.EditText.Text
                });
                progress.Dismiss();
                // A successful reply with neither an agent nor a client opens nothing, and the
                // login screen stays as it is.
                if (!loginResponse.Error)
                {
                    usernameLayout.Error = null;
                    passwordLayout.Error = null;
                    // A login holding both an agent and a client opens the agent's home, whose
                    // layout BaseActivity picks first.
                    if (loginResponse.UserLogin.Agent != null)
                    {
                        StartActivity(new Intent(this, typeof(AgentHomeActivity)));
                        // Finish drops the login screen, so Back from the home screen does not
                        // return here.
                        Finish();
                    }
                    else if (loginResponse.UserLogin.Client != null)
                    {
                        StartActivity(new Intent(this, typeof(ClientHomeActivity)));
                        Finish();
                    }
                }
                else if (loginResponse.UserMessage == "Bad login")
                {
                    // A "Bad login" reply always flags the password. The username is flagged only
                    // when AgentExists is false, so an unknown name marks both fields.
                    passwordLayout.Error = "Password Incorrect";
                    if (!loginResponse.AgentExists)
                    {
                        usernameLayout.Error = "Username doesn't exist";
                    }
                    else
                    {
                        usernameLayout.Error = null;
                    }
                }
                else
                {
                    // Any other error shows the server's UserMessage unchanged.
                    Toast.MakeText(this, loginResponse.UserMessage, ToastLength.Long).Show();
                }
            };

            forgotPassword.Click += (sender, args) =>
            {
                // An ActionView intent hands this page to whichever app handles web links, usually
                // a browser.
                Android.Net.Uri uri = Android.Net.Uri.Parse("https://portal.example/ForgotPassword");
                Intent intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            };
        }
    }
}

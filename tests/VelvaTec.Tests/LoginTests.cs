/*
 * Tests the login screen and the splash routing. Because of the fresh install, LoginActivity is on
 * top before any sign-in. Phone.Launch without a fresh install keeps the cache, so the screen it
 * opens depends on whether the cached token has expired and on the cached role. Field errors show
 * on the input layouts, while a server that cannot be reached shows a toast.
 */
using System;
using VelvaTec.Domain;
using VelvaTec.Droid.Activities;
using Xunit;

namespace VelvaTec.Tests
{
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void Splash_routes_by_the_token_and_the_cached_role()
        {
            Assert.IsType<LoginActivity>(Phone.TopActivity);
            SignIn("dana.reyes", "velva123");
            // Relaunching with a valid agent token skips login and opens the agent home.
            Phone.Launch();
            Assert.IsType<AgentHomeActivity>(Phone.TopActivity);

            var token = Cache.Instance.AuthToken;
            // The token text stays the same, but its expiry moves one minute into the past.
            Cache.Instance.AuthToken = new AuthorizationToken { Token = token.Token, Expires = DateTime.UtcNow.AddMinutes(-1) };
            Phone.Launch();
            // An expired token sends the splash back to login, even though a role is still cached.
            Assert.IsType<LoginActivity>(Phone.TopActivity);

            SignIn("lee.park", "client789");
            Phone.Launch();
            // After a client signs in, the same relaunch opens the client home instead.
            Assert.IsType<ClientHomeActivity>(Phone.TopActivity);
        }

        [Fact]
        public void Forgot_password_opens_the_portal_page()
        {
            Assert.Contains("* intent: android.intent.action.VIEW https://portal.example/ForgotPassword", Run("tap btnForgotPassword"));
        }

        [Fact]
        public void Agent_login_opens_the_agents_home_on_the_brokers_colour()
        {
            SignIn("dana.reyes", "velva123");
            var screen = Phone.Screen();
            Assert.IsType<AgentHomeActivity>(Phone.TopActivity);
            Assert.Contains("drawer (closed, header #1E88E5)", screen);
            Assert.Contains("userNameDisplay: Dana Reyes", screen);
            Assert.Contains("userEmailDisplay: dana.reyes@harborpoint.example", screen);
            Assert.Contains("brokerName: Harbor Point Realty", screen);
        }

        [Fact]
        public void Client_login_opens_the_clients_home_with_the_clients_agent()
        {
            SignIn("lee.park", "client789");
            var screen = Phone.Screen();
            Assert.IsType<ClientHomeActivity>(Phone.TopActivity);
            // A client login leaves no agent in the cache, and the agent shown comes with the
            // client's data.
            Assert.Null(Cache.Instance.Agent);
            Assert.Contains("home_clientName: Lee Park", screen);
            Assert.Contains("home_clientEmail: " + Cache.Instance.Client.Email, screen);
            Assert.Contains("agentName: Dana Reyes", screen);
        }

        [Fact]
        public void Login_errors_show_on_the_fields_or_in_a_toast()
        {
            var screen = Run("type tilUsername dana.reyes", "type tilPassword wrong", "tap btnLogin");
            // A wrong password marks only the password field, and the username field shows no
            // error.
            Assert.Contains("tilPassword: *****  (error: Password Incorrect)", screen);
            Assert.DoesNotContain("Username doesn't exist", screen);

            // Only the username is retyped, so the earlier wrong password is still in place.
            Assert.Contains("tilUsername: nobody  (error: Username doesn't exist)", Run("type tilUsername nobody", "tap btnLogin"));

            // With the API URL pointed at an unreachable local port, the login fails with a toast.
            // RunWithSetting restores the variable afterwards.
            Assert.Contains("* toast: Unable to reach the server", RunWithSetting("VELVATEC_API_URL", "http://127.0.0.1:1/api/", "tap btnLogin"));
            Assert.IsType<LoginActivity>(Phone.TopActivity);
        }
    }
}

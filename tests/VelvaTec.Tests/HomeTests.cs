/*
 * Tests the agent and client home screens by sending phone commands through the PhoneTest helpers
 * and checking both the printed screen text and the Cache singleton. The base constructor gives
 * every test a fresh install, so each test signs in again. Check-in flows set a GPS fix, open a
 * drawer item and confirm with Yes. AssertCheckedIn reads the screen after each change of check-in
 * state and checks the emergency button and both drawer items together.
 */
using System.Linq;
using VelvaTec.Droid.Activities;
using Xunit;

namespace VelvaTec.Tests
{
    public class HomeTests : PhoneTest
    {
        /// <summary>
        /// Checked in, the emergency button shows and the drawer offers check-out in place of check-in.
        /// </summary>
        private static void AssertCheckedIn(bool checkedIn, string checkInItem, string checkOutItem)
        {
            // The screen is read once, so all three checks see the same state.
            var screen = Phone.Screen();
            Assert.Equal(checkedIn, screen.Contains("fab:"));
            Assert.Equal(checkedIn, screen.Contains(checkOutItem));
            // The check-in item is expected only while checked out, which is the inverse of the
            // other two checks.
            Assert.Equal(!checkedIn, screen.Contains(checkInItem));
        }

        [Fact]
        public void Agent_checks_in_at_a_known_place_and_out_again()
        {
            SignIn("dana.reyes", "velva123");
            // CheckIn uses its default fix of 39.799, -89.644, and its output includes the
            // confirmation dialog and then the toast.
            var output = CheckIn("nav_check_in_agent");
            Assert.Contains("* dialog: Check In - Do you want to check in? [Yes] [No]", output);
            Assert.Contains("* toast: Checked in at 100 Maple Ave, Springfield", output);
            AssertCheckedIn(true, "nav_check_in_agent", "nav_check_out_agent");

            // Checking out takes the same two steps, opening the drawer item and then pressing
            // Yes.
            Assert.Contains("* toast: Checked out Successfully", Run("menu nav_check_out_agent", "press Yes"));
            AssertCheckedIn(false, "nav_check_in_agent", "nav_check_out_agent");
        }

        [Fact]
        public void Agent_check_in_needs_an_address_for_the_fix()
        {
            SignIn("dana.reyes", "velva123");
            // At the fix 39.0, -89.0 the app refuses with a toast, so the drawer still offers
            // check-in afterwards.
            Assert.Contains("* toast: Location unavailable for address", CheckIn("nav_check_in_agent", "39.0", "-89.0"));
            AssertCheckedIn(false, "nav_check_in_agent", "nav_check_out_agent");
        }

        [Fact]
        public void Client_checks_in_with_a_gps_fix_and_out_again()
        {
            SignIn("lee.park", "client789");
            // With GPS off, the expected text ends in a newline so that it cannot match the longer
            // "for address" refusal.
            Assert.Contains("* toast: Location unavailable\n", Run("gps off", "menu nav_client_checkIn", "press Yes"));

            // A client fix is given explicitly, and it differs from the agent default.
            Assert.Contains("* toast: Checked in at 250 Oak St, Springfield", CheckIn("nav_client_checkIn", "39.801", "-89.65"));
            AssertCheckedIn(true, "nav_client_checkIn", "nav_client_checkOut");

            Assert.Contains("* toast: Checked out Successfully", Run("menu nav_client_checkOut", "press Yes"));
            AssertCheckedIn(false, "nav_client_checkIn", "nav_client_checkOut");
        }

        [Fact]
        public void Contacts_added_appear_in_the_list_and_the_cache()
        {
            SignIn("omar.hale", "velva456");
            Run("menu nav_contact");
            // Tapping add on the empty form raises an error dialog instead of adding a contact.
            Assert.Contains("* dialog: Error - A contact needs a name and a phone number", Run("tap btnAddContact"));
            // The dialog has to be closed first. The first contact is added here, and the second
            // is typed but only added by the tap on the next line.
            Run("press Close", "type contactName Ada Hale", "type contactPhone 555-0201", "tap btnAddContact",
                "type contactName Ben Hale", "type contactPhone 555-0202");

            // Later list entries print on their own line, indented by four spaces.
            Assert.Contains("contactList: Ada Hale: 555-0201\n    Ben Hale: 555-0202", Run("tap btnAddContact"));
            // The cache keeps contacts in the order they were added.
            Assert.Equal(new[] { "555-0201", "555-0202" }, Cache.Instance.Contacts.Select(c => c.PhoneNumber));
        }

        [Fact]
        public void Profile_saves_a_new_name_and_shows_a_refusal()
        {
            SignIn("omar.hale", "velva456");
            // Typing with no text leaves the first name empty, so the save below is refused.
            Run("menu nav_agent_profile", "type profileFirstName");
            Assert.Contains("* dialog: Error - First name is required [Close]", Run("tap btnSaveProfile"));
            // A refused save leaves the cached agent unchanged.
            Assert.Equal("Omar", Cache.Instance.Agent.FirstName);

            Assert.Contains("* toast: Profile updated", Run("press Close", "type profileFirstName Omari", "tap btnSaveProfile"));
            Assert.Equal("Omari", Cache.Instance.Agent.FirstName);
        }

        [Fact]
        public void Help_opens_from_the_drawer_and_back_returns_home()
        {
            SignIn("dana.reyes", "velva123");
            var screen = Run("menu nav_help");
            Assert.Contains("AgentHomeActivity: Help", screen);
            Assert.Contains("A long press on the button stops the alarm.", screen);

            // Going back from help returns to home, with the home item checked in the drawer.
            screen = Run("back");
            Assert.Contains("AgentHomeActivity: Home", screen);
            Assert.Contains("[x] nav_home: Home", screen);
            Assert.Contains("brokerName: Harbor Point Realty", screen);
        }

        [Fact]
        public void Client_drawer_opens_broker_info_contacts_and_profile()
        {
            SignIn("lee.park", "client789");
            Assert.Contains("brokerName: Harbor Point Realty", Run("menu nav_client_cases"));
            Assert.Contains("contactList: Jamie Park: 555-0166", Run("menu nav_client_contacts"));
            // The profile form saves a client's email as well as an agent's name.
            Assert.Contains("* toast: Profile updated", Run("menu nav_client_profile", "type profileEmail lee@park.example", "tap btnSaveProfile"));
            Assert.Equal("lee@park.example", Cache.Instance.Client.Email);
        }

        [Fact]
        public void Logout_asks_then_clears_the_cache_and_opens_login()
        {
            SignIn("dana.reyes", "velva123");
            // Logging out asks for confirmation first. Only pressing Yes clears the session.
            Assert.Contains("* dialog: Are you sure you want to log out? [Yes] [No]", Run("menu nav_logout"));
            Run("press Yes");
            // After confirming, the login screen is on top and both the token and the agent are
            // gone from the cache.
            Assert.IsType<LoginActivity>(Phone.TopActivity);
            Assert.Null(Cache.Instance.AuthToken);
            Assert.Null(Cache.Instance.Agent);
        }
    }
}

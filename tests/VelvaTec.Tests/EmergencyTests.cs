/*
 * Drives the emergency button through the phone after signing in and checking in. The tests check
 * that a tap sends the contacts an SMS with the geocoded address, or the raw coordinates if
 * geocoding fails, plus the user's name and the photo, and that a long press stops the alarm. They
 * also check that GPS off offers the location settings, and that denied permissions warn and
 * prompt again.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace VelvaTec.Tests
{
    public class EmergencyTests : PhoneTest
    {
        /// <summary>
        /// Photo, alarm, flashlight on, the text for the contacts with the photo, the long press
        /// made during the flashlight's pause answered, flashlight off, in that order.
        /// </summary>
        private static void AssertSequence(string output, string numbers, string address, string name)
        {
            // The steps are joined with .* under Singleline, so other events may fall between them
            // but not out of order. Only the SMS step is escaped, including the newlines and
            // four-space indents of the intent's extras. It stops at the photo name's prefix, so
            // whatever follows is not checked.
            Assert.Matches(new Regex(string.Join(".*",
                @"\* photo taken: \S*/Pictures/EmergencyPictures/emergencyPhoto_",
                @"\* alarm playing",
                @"\* flashlight on",
                Regex.Escape($"* intent: android.intent.action.SEND smsto:{numbers} image/png\n    address = {numbers}\n    sms_body = HELP!!! I am in danger. Please call 911 with my location - {address}. {name}\n    android.intent.extra.STREAM = content://com.velvatec.droid.fileprovider/emergency_pictures/emergencyPhoto_"),
                @"\* toast: Alarm Disabled",
                @"\* flashlight off"), RegexOptions.Singleline), output);
        }

        /// <summary>
        /// Taps the emergency button and long-presses it a few seconds later, while the flashlight
        /// is still on; returns all that the phone printed until the app was idle.
        /// </summary>
        private static string TapThenHoldInThePause()
        {
            // With a 4 s wait the tap's Run stops waiting for idle while the flashlight is still
            // on, so the hold lands in that pause. The finally puts back the 60 s the other tests
            // run with.
            Phone.Timeout = TimeSpan.FromSeconds(4);
            try
            {
                return Run("tap fab", "hold fab");
            }
            finally
            {
                Phone.Timeout = TimeSpan.FromSeconds(60);
            }
        }

        [Fact]
        public void Agent_emergency_texts_the_contacts_the_address_and_the_photo()
        {
            SignIn("dana.reyes", "velva123");
            CheckIn("nav_check_in_agent");
            // Run("screen") waits up to the restored 60 s, so it gathers events that arrive after
            // the hold's shorter wait ended, such as the toast and the flashlight going off.
            AssertSequence(TapThenHoldInThePause() + Run("screen"), "555-0144;555-0155;", "100 Maple Ave, Springfield, IL 62701, USA", "Dana Reyes");
        }

        [Fact]
        public void Client_emergency_is_signed_with_the_clients_name()
        {
            SignIn("lee.park", "client789");
            CheckIn("nav_client_checkIn", "39.801", "-89.65");
            AssertSequence(TapThenHoldInThePause() + Run("screen"), "555-0166;", "250 Oak St, Springfield, IL 62702, USA", "Lee Park");
        }

        [Fact]
        public void Failed_geocoding_texts_the_coordinates()
        {
            SignIn("dana.reyes", "velva123");
            CheckIn("nav_check_in_agent");
            // Pointing geocoding at port 1 on the loopback makes the request fail, and the text
            // then carries the checked-in coordinates instead of an address.
            Assert.Contains("sms_body = HELP!!! I am in danger. Please call 911 with my location - 39.799, -89.644. Dana Reyes",
                RunWithSetting("VELVATEC_GEOCODING_URL", "http://127.0.0.1:1/geocode/json", "tap fab"));
        }

        [Fact]
        public void Unknown_address_toasts_a_new_photo_ends_the_last_alarm_and_a_long_press_stops_it()
        {
            SignIn("dana.reyes", "velva123");
            CheckIn("nav_check_in_agent");
            // The point 39.0, -89.0 gets no address from the geocoder, so the app toasts Undefined
            // Address and sends no text, yet the alarm still plays.
            var output = Run("gps 39.0 -89.0", "tap fab");
            Assert.Contains("* alarm playing", output);
            Assert.Contains("* toast: Undefined Address", output);
            Assert.DoesNotContain("action.SEND", output);
            // A second tap stops the first tap's alarm and then starts a new one, and the pattern
            // requires the two events back to back.
            Assert.Matches(@"\* alarm stopped: alarm.mp3\n\* alarm playing", Run("tap fab"));

            output = Run("hold fab");
            Assert.Contains("* alarm stopped", output);
            Assert.Contains("* toast: Alarm Disabled", output);
        }

        [Fact]
        public void Emergency_with_the_gps_off_offers_the_location_settings()
        {
            SignIn("dana.reyes", "velva123");
            CheckIn("nav_check_in_agent");
            Assert.Contains("* dialog: Warning - Your GPS is not enabled. Do you want to enable it? [Yes] [No]", Run("gps off", "tap fab"));
            Assert.Contains("* intent: android.settings.LOCATION_SOURCE_SETTINGS", Run("press Yes"));
        }

        [Fact]
        public void Denied_permissions_warn_and_ask_again()
        {
            // Signing in raises the system permission prompt. Denying it leaves
            // InitialPermissionsChecked false and shows a warning whose Yes asks again for
            // location and camera.
            var output = Run("type tilUsername lee.park", "type tilPassword client789", "tap btnLogin", "press Deny");
            Assert.Contains("* dialog: Warning - You have not accepted all permissions", output);
            Assert.False(Cache.Instance.InitialPermissionsChecked);

            Assert.Contains("* system prompt: Allow the app to use ACCESS_FINE_LOCATION, CAMERA", Run("press Yes"));
            Run("press Allow");
            Assert.True(Cache.Instance.InitialPermissionsChecked);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using VelvaTec.Handset;
using Xunit;

// The Android host and the app's cache are one per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelvaTec.Tests
{
    /// <summary>
    /// Drives the app on the phone stand-in, against the back end's stand-in, with the phone's own
    /// commands; each test begins on a freshly installed app.
    /// </summary>
    public abstract class PhoneTest
    {
        protected static readonly Phone Phone = new Phone(Path.Combine(Path.GetTempPath(), "velvatec-tests-" + Environment.ProcessId));

        protected PhoneTest()
        {
            Phone.Launch(freshInstall: true);
        }

        /// <summary>
        /// Runs the commands in turn and returns all that they printed.
        /// </summary>
        protected static string Run(params string[] commands)
        {
            return string.Join("\n", commands.Select(Phone.Run));
        }

        /// <summary>
        /// Runs the commands with one of the app's settings (an environment variable) set to value,
        /// then sets it back; returns all that they printed.
        /// </summary>
        protected static string RunWithSetting(string name, string value, params string[] commands)
        {
            var kept = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
            try
            {
                return Run(commands);
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, kept);
            }
        }

        /// <summary>
        /// Signs in from the login screen and allows the permissions that the home screen asks for.
        /// </summary>
        protected static string SignIn(string userName, string password)
        {
            var output = Run("type tilUsername " + userName, "type tilPassword " + password, "tap btnLogin");
            return Phone.Prompt == null ? output : output + Run("press Allow");
        }

        protected static string CheckIn(string menuItem, string latitude = "39.799", string longitude = "-89.644")
        {
            return Run($"gps {latitude} {longitude}", "menu " + menuItem, "press Yes");
        }
    }
}

using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using VelvaTec.Droid;
using Xunit;

namespace VelvaTec.Tests
{
    public class AndroidLoggerTests : PhoneTest
    {
        [Fact]
        public void Each_level_writes_once_to_the_device_log_and_to_NLog_with_its_method()
        {
            var memory = new MemoryTarget { Layout = "${level}|${event-properties:Method}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(memory);
            LogManager.Configuration = config;
            var logger = AndroidLogger.Create("LoggerTest");
            var ex = new InvalidOperationException("boom");

            logger.Error("e1", "LoggerTag");
            logger.Error("e2", ex, "LoggerTag");
            logger.Info("i1", "LoggerTag");
            logger.Info("i2", ex, "LoggerTag");
            logger.Trace("t1", "LoggerTag");
            logger.Trace("t2", ex, "LoggerTag");

            var method = nameof(Each_level_writes_once_to_the_device_log_and_to_NLog_with_its_method);
            Assert.Equal(new[] { "Error|e1", "Error|e2", "Info|i1", "Info|i2", "Trace|t1", "Trace|t2" }
                .Select(l => l.Replace("|", "|" + method + "|")), memory.Logs);
            foreach (var line in new[] { "E/LoggerTag: e1", "E/LoggerTag: e2", "I/LoggerTag: i1", "I/LoggerTag: i2", "I/LoggerTag: t1", "I/LoggerTag: t2" })
            {
                // An entry with an exception may carry more lines after the message, so a logcat
                // line matches if it is the message alone or starts with the message and a
                // newline.
                Assert.Single(Phone.Logcat, l => l == line || l.StartsWith(line + "\n"));
            }
        }
    }
}

/*
 * Sends each message both to Android's logcat and to an NLog logger named after the calling class.
 * Create hands out one instance per class name from a static dictionary. Each logging method
 * builds an NLog event at its level, writes the logcat line, tags the event with the name of the
 * method that called the logger, and then passes the event to NLog.
 */
using Android.Util;
using VelvaTec.Mobile.Shared;
using NLog;
using System;
using System.Collections.Concurrent;

namespace VelvaTec.Droid
{
    public class AndroidLogger : IMobileLogger
    {
        private readonly ILogger _logger;
        private static ConcurrentDictionary<string, IMobileLogger> _loggers = new ConcurrentDictionary<string, IMobileLogger>();

        public AndroidLogger(string className)
        {
            _logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Returns the logger already stored under the name, or builds and stores a new one, so
        /// repeated calls with the same class name share one logger.
        /// </summary>
        public static IMobileLogger Create(string className)
        {
            IMobileLogger rtn;

            if (_loggers.ContainsKey(className))
            {
                rtn = _loggers[className];
            }
            else
            {
                rtn = new AndroidLogger(className);
                _loggers[className] = rtn;
            }
            return rtn;
        }

        public void Error(string message, string tag = null)
        {
            var log = new LogEventInfo(LogLevel.Error, _logger.Name, message);

            Log.Error(tag, message);

            SetStackTrace(log);

            _logger.Log(log);
        }

        public void Error(string message, Exception ex, string tag = null)
        {
            // When there is no exception, a plain message event is built and logcat gets no
            // throwable.
            var log = ex != null
                    ? new LogEventInfo(LogLevel.Error, _logger.Name, null, message, null, ex)
                    : new LogEventInfo(LogLevel.Error, _logger.Name, message);

            // The .NET exception is wrapped in a Java Throwable that holds its ToString text, so
            // that text shows up in logcat.
            Log.Error(tag, ex != null ? new Java.Lang.Throwable(ex.ToString()) : null, message);

            SetStackTrace(log);

            _logger.Log(log);
        }

        public void Info(string message, string tag = null)
        {
            var log = new LogEventInfo(LogLevel.Info, _logger.Name, message);

            Log.Info(tag, message);

            SetStackTrace(log);

            _logger.Log(log);
        }

        public void Info(string message, Exception ex, string tag = null)
        {
            var log = new LogEventInfo(LogLevel.Info, _logger.Name, null, message, null, ex);

            Log.Info(tag, new Java.Lang.Throwable(ex.ToString()), message);

            SetStackTrace(log);

            _logger.Log(log);
        }

        public void Trace(string message, string tag = null)
        {
            var log = new LogEventInfo(LogLevel.Trace, _logger.Name, message);

            // Trace messages go to logcat at Info priority, and only the NLog event carries the
            // Trace level.
            Log.Info(tag, message);

            SetStackTrace(log);

            _logger.Log(log);
        }

        public void Trace(string message, Exception ex, string tag = null)
        {
            var log = new LogEventInfo(LogLevel.Trace, _logger.Name, null, message, null, ex);

            Log.Info(tag, new Java.Lang.Throwable(ex.ToString()), message);

            SetStackTrace(log);

            _logger.Log(log);
        }

        private void SetStackTrace(LogEventInfo log)
        {
            var stackTrace = new System.Diagnostics.StackTrace();
            // Frame 0 is this method and frame 1 is the public logging method, so frame 2 is its
            // caller. A call to Error made from LoadData records "LoadData".
            var method = stackTrace.GetFrame(2).GetMethod();
            // Only the method name is recorded, not its class.
            log.Properties["Method"] = method.Name;
        }
    }
}

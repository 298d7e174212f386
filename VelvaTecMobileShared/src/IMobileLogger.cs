/*
 * Declares Error, Info and Trace logging methods, each with an overload that adds an exception;
 * every tag parameter is optional and defaults to null.
 */
using System;

namespace VelvaTec.Mobile.Shared
{
    public interface IMobileLogger
    {
        void Error(string message, string tag = null);
        void Error(string message, Exception ex, string tag = null);
        void Info(string message, string tag = null);
        void Info(string message, Exception ex, string tag = null);
        void Trace(string message, string tag = null);
        void Trace(string message, Exception ex, string tag = null);
    }
}

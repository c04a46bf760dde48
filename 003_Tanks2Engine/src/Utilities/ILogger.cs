/*
 * Logging contract that keeps expected and unexpected exceptions apart, and also takes errors,
 * suspicious actions, assertions and named events with string key-value parameters.
 */
using System;
using System.Collections.Generic;

namespace Tanks2Engine.Utilities
{
    public interface ILogger
    {
        void LogExpectedException(string context, Exception e);
        void LogUnexpectedException(string context, Exception e);
        void LogError(Exception e);
        void LogUnexpected(string message);
        void LogSuspiciousAction(string s);
        void Assert(bool condition, string message);
        /// <summary>
        /// An event may be logged with no parameters at all.
        /// </summary>
        void LogEvent(string eventName, params KeyValuePair<string, string>[] parameters);
    }
}

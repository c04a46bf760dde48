/*
 * Sends diagnostics on Android: unexpected exceptions go to BugSense and to Flurry as errors,
 * failed asserts go to BugSense and the Android error log, suspicious actions go only to the
 * Android log as warnings, and events go to Flurry. Expected exceptions are not reported anywhere.
 */
using BugSense;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Tanks2Engine.Utilities;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    public class AndroidLogger : ILogger
    {
        public void LogExpectedException(string context, Exception e)
        {
        }

        public void LogUnexpectedException(string context, Exception e)
        {
            // Settings may be null or hold no user id, and then the report is sent without a user
            // identifier.
            if (PlatformDependencies.Settings != null && PlatformDependencies.Settings.UserId.HasValue)
            {
                BugSenseHandler.Instance.UserIdentifier = PlatformDependencies.Settings.UserId.Value.ToString();
            }

            BugSenseHandler.Instance.SendException(e);

            FlurryClient.Instance.onError(context, e.ToString(), e.GetType().ToString());
        }

        public void LogError(Exception e)
        {
            LogUnexpectedException("Error", e);
        }

        public void LogUnexpected(string message)
        {
            // An attached debugger stops here first, before anything is reported.
            if (Debugger.IsAttached)
                Debugger.Break();

            if (PlatformDependencies.Settings != null && PlatformDependencies.Settings.UserId.HasValue)
            {
                BugSenseHandler.Instance.UserIdentifier = PlatformDependencies.Settings.UserId.Value.ToString();
            }

            // Throwing and catching gives the exception a stack trace before it is sent, since
            // BugSense takes an exception rather than a message.
            try
            {
                throw new InvalidOperationException("Ship assert: " + message);
            }
            catch (Exception e)
            {
                BugSenseHandler.Instance.SendException(e);
            }

            global::Android.Util.Log.Error("SteelTactics", message);
        }

        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        static void ShowAssert(string message)
        {
            PlatformDependencies.Debugging.ShowAssertDialog(message);
        }

        public void LogSuspiciousAction(string s)
        {
            global::Android.Util.Log.Warn("SteelTactics", s);
        }

        public void Assert(bool condition, string message)
        {
            if (!condition)
                LogUnexpected(message);
        }

        public void LogEvent(String eventName, params KeyValuePair<String, String>[] parameters)
        {
            // Only a null array takes the parameterless call; an empty array sends an empty
            // dictionary, and for a repeated key the last value wins.
            if (parameters != null)
            {
                var dict = new Dictionary<String, String>();
                foreach (var pair in parameters)
                    dict[pair.Key] = pair.Value;
                FlurryClient.Instance.LogEvent(eventName, dict);
            }
            else
                FlurryClient.Instance.LogEvent(eventName);
        }
    }
}

// Stands in for the Flurry analytics client (sessions, user id, errors, events) that the app reaches as
// Tanks2WP8.Android.FlurryClient. Only the members the app calls. Nothing is sent.
using System.Collections.Generic;
using Android.App;

namespace Tanks2WP8.Android
{
    public class FlurryClient
    {
        /// <summary>
        /// The logger reaches the client through Instance, which the newest client takes.
        /// </summary>
        public FlurryClient()
        {
            Instance = this;
        }

        public static FlurryClient Instance { get; private set; }

        public void OnStartActivity(Activity activity)
        {
        }

        public void OnStopActivity(Activity activity)
        {
        }

        public void setUserId(string userId)
        {
        }

        public void onError(string errorId, string message, string errorClass)
        {
        }

        public void LogEvent(string eventId)
        {
        }

        public void LogEvent(string eventId, Dictionary<string, string> parameters)
        {
        }
    }
}

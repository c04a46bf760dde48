using System;
using Android.App;
using Android.Content;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    /// <summary>
    /// Hands links and mail to other apps through intents started from the activity.
    /// </summary>
    public class AndroidNavigation : INavigation
    {
        private readonly Activity _activity;

        public AndroidNavigation(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// The "param" extra of the intent the activity started with, as a notification sets it
        /// (for example "game=&lt;guid&gt;"), or null.
        /// </summary>
        public string LaunchParameter
        {
            get
            {
                var extras = _activity.Intent.Extras;
                return extras != null ? extras.GetString("param") : null;
            }
        }

        public void OpenUrl(string url)
        {
            _activity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
        }

        public void OpenMarketplaceReviewPage()
        {
            OpenUrl("market://details?id=" + _activity.PackageName);
        }

        public void NewEmail(string subject, string to, string body)
        {
            var mailto = "mailto:" + Uri.EscapeDataString(to) +
                "?subject=" + Uri.EscapeDataString(subject) +
                "&body=" + Uri.EscapeDataString(body);
            _activity.StartActivity(new Intent(Intent.ActionSendto, global::Android.Net.Uri.Parse(mailto)));
        }
    }
}

/*
 * Shows an assert message in an alert dialog titled "Assert" over the game's activity.
 */
using Android.App;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    public class AndroidDebugging : IDebugging
    {
        /// <summary>
        /// Android dialogs must be built on the UI thread, so the builder runs inside
        /// RunOnUiThread.
        /// </summary>
        public void ShowAssertDialog(string message)
        {
            ((Activity)Activity1.Instance).RunOnUiThread(() =>
                new AlertDialog.Builder(Activity1.Instance)
                    .SetTitle("Assert")
                    .SetMessage(message)
                    .Show());
        }
    }
}

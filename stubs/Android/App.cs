// Stands in for Xamarin.Android's Android.App: Activity, the manifest attributes ([Activity], [Service],
// [IntentFilter]), AlertDialog, notifications and PendingIntent. Only the members the app calls.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0
    }

    /// <summary>
    /// The lifecycle methods are driven by the host (see AndroidGameActivity.Launch and Finish).
    /// </summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        /// <summary>
        /// The view that last asked for focus; removing it from its layout clears this.
        /// </summary>
        public View CurrentFocus { get; internal set; }

        public virtual void SetContentView(View view)
        {
        }

        /// <summary>
        /// The game loop runs on the UI thread here, so the action runs at once, as Android does
        /// when it is called on the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        /// <summary>
        /// Pauses, stops and destroys the activity, as Android does when it finishes.
        /// </summary>
        public void Finish()
        {
            OnPause();
            OnStop();
            OnDestroy();
        }

        /// <summary>
        /// Hands a result to the activity as Android does when an activity it started returns
        /// (the billing stand-in's purchase screen).
        /// </summary>
        internal void DeliverActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }

        public string[] Categories { get; set; }
    }

    public class AlertDialog
    {
        /// <summary>
        /// There is no dialog UI on this host: Show writes the title and message to the console.
        /// </summary>
        public class Builder
        {
            private string _title;
            private string _message;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public AlertDialog Show()
            {
                Console.Error.WriteLine("AlertDialog " + _title + ": " + _message);
                return new AlertDialog();
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824
    }

    public class PendingIntent
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent();
        }
    }

    public class Notification
    {
        internal string Title { get; private set; }

        internal string Text { get; private set; }

        /// <summary>
        /// Keeps the title and text for NotificationManager.Notify.
        /// </summary>
        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }

    /// <summary>
    /// This host has no notification shade, so a notification is written to the console.
    /// </summary>
    public class NotificationManager
    {
        public void Notify(int id, Notification notification)
        {
            Console.Error.WriteLine("Notification " + notification.Title + ": " + notification.Text);
        }
    }
}

// Stands in for Xamarin.Android's Android.Content (Context, Intent, the [BroadcastReceiver] attribute)
// and Android.Content.PM (the manifest enums, ApplicationInfo). Only the members the app calls.
using System;
using Android.App;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views.InputMethods;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    /// <summary>
    /// One process runs one activity here, so the activity is also its own application context.
    /// </summary>
    public abstract class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public Context ApplicationContext
        {
            get { return this; }
        }

        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        /// <summary>
        /// The app's package name; here the name of the app's assembly.
        /// </summary>
        public string PackageName
        {
            get { return typeof(Context).Assembly.GetName().Name.ToLowerInvariant(); }
        }

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService:
                    return new ConnectivityManager();
                case InputMethodService:
                    return new InputMethodManager();
                case NotificationService:
                    return new NotificationManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// No other app runs on this host to take the intent (browser, store, mail), so it is written
        /// to the console.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.Error.WriteLine("StartActivity " + intent.Action + " " + intent.Data);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendto = "android.intent.action.SENDTO";

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
        }

        public Intent(string action, Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; private set; }

        public Uri Data { get; private set; }

        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null)
            {
                Extras = new Bundle();
            }

            Extras.PutString(name, value);
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128
    }

    public class ApplicationInfo
    {
        /// <summary>
        /// The resource id of the launcher icon; there are no resources here.
        /// </summary>
        public int Icon { get; set; }
    }
}

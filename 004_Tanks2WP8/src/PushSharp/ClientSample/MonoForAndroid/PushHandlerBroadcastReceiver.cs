/*
 * Receives Google Cloud Messaging broadcasts on Android and hands them to a service that logs
 * registration and error events and turns incoming pushes into game updates or system
 * notifications. The receiver only declares which intents it accepts. The service is built with
 * the shared sender ids and forwards a new registration id to AndroidNotificationProvider. For
 * each message, a "count" extra updates the local tile count; otherwise an optional "parameter"
 * extra goes to the provider and a notification is posted whose tap opens Activity1 with that
 * parameter.
 */
using System;
using Android.App;
using PushSharp.Client;
using Android.Content;
using Android.Util;
using Tanks2WP8.Android;

namespace PushSharp.ClientSample.MonoForAndroid
{
	/// <summary>
	/// The permission restricts delivery to senders holding the GCM send permission, and the three
	/// filters accept message, registration and retry intents.
	/// </summary>
	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
	[IntentFilter (new string[]{ "com.google.android.c2dm.intent.RECEIVE" }, Categories = new string[]{ "@PACKAGE_NAME@" })]
	[IntentFilter (new string[]{ "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new string[]{ "@PACKAGE_NAME@" })]
	[IntentFilter (new string[]{ "com.google.android.gcm.intent.RETRY" }, Categories = new string[]{ "@PACKAGE_NAME@" })]
	public class PushHandlerBroadcastReceiver : PushHandlerBroadcastReceiverBase<PushHandlerService>
	{
        // Log tag for the service's own log lines; the message-content lines in OnMessage use
        // "STNotification" instead.
        public const string TAG = "PushSharp-GCM";

		// Passed to the PushHandlerServiceBase constructor when each service instance is created.
		public static string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };
	}

	[Service] //Must use the service tag
	public class PushHandlerService : PushHandlerServiceBase
	{
		public PushHandlerService () : base (PushHandlerBroadcastReceiver.SENDER_IDS)
		{
		}

		//This is the method that is called when you register with GCM from the PushClient
		protected override void OnRegistered (Context context, string registrationId)
		{
			Log.Verbose (PushHandlerBroadcastReceiver.TAG, "GCM Registered: " + registrationId);

            // The provider is called here without the null check that OnMessage applies to
            // Instance.
            Tanks2WP8.Android.AndroidNotificationProvider.Instance.RegistrationSucceeded(registrationId);
		}

		protected override void OnUnRegistered (Context context, string registrationId)
		{
			Log.Verbose (PushHandlerBroadcastReceiver.TAG, "GCM Unregistered: " + registrationId);
		}
        
		//This is the actual method that will be called when your service receives a push message
        protected override void OnMessage (Context context, Intent intent)
		{
			Log.Info (PushHandlerBroadcastReceiver.TAG, "GCM Message Received!");

            // Stays empty when the push carries no "parameter" extra, which makes ShowNotification
            // use notification id 0.
            var param = string.Empty;
            // Any exception raised while reading extras or posting the notification is caught and
            // discarded, so a malformed push produces no notification.
            try
            {
                if (intent != null && intent.Extras != null)
                {
                    // "count" takes precedence: a push carrying it only updates the tile count,
                    // even if it also has title or content extras.
                    if (intent.Extras.ContainsKey("count"))
                    {
                        if (AndroidNotificationProvider.Instance != null)
                        {
                            AndroidNotificationProvider.Instance.UpdateLocalTileCount(intent.Extras.GetInt("count"));
                        }
                    }
                    else
                    {
                        Log.Info("STNotification", "Got notification");
                        if (intent.Extras.ContainsKey("parameter"))
                        {
                            param = intent.Extras.GetString("parameter");
                            if (AndroidNotificationProvider.Instance != null)
                            {
                                AndroidNotificationProvider.Instance.OnToastReceived(param);
                            }
                            Log.Info("STNotification", "toastParam = " + param);
                        }
                        // Missing "title" or "content" extras come back as null from GetString,
                        // and the notification is built with those nulls.
                        ShowNotification(context,
                            intent.Extras.GetString("title"),
                            intent.Extras.GetString("content"),
                            param);
                    }
                }
            }
            catch
            {
            }
        }

		protected override bool OnRecoverableError (Context context, string errorId)
		{
			Log.Warn (PushHandlerBroadcastReceiver.TAG, "Recoverable Error: " + errorId);

			return base.OnRecoverableError (context, errorId);
		}

		protected override void OnError (Context context, string errorId)
		{
			Log.Error (PushHandlerBroadcastReceiver.TAG, "GCM Error: " + errorId);
		}

        void ShowNotification(Context context, string title, string content, string param)
        {
            // Zero is the id for every push without a parameter, so each one replaces the previous
            // parameter-less notification.
            var notificationId = 0;

            var notificationIntent = new Intent(context, typeof(Tanks2WP8.Activity1));
            if (!String.IsNullOrEmpty(param))
            {
                notificationIntent.PutExtra("param", param);
                // Pushes with different parameters usually hash to different ids and stay as
                // separate notifications; a repeated parameter reuses its id.
                notificationId = param.GetHashCode();
            }
            notificationIntent.SetAction("toast");
            // Request code is the notification id, so each parameter gets its own pending
            // intent; OneShot lets each be used once.
            var contentIntent = PendingIntent.GetActivity(context, notificationId, notificationIntent, PendingIntentFlags.OneShot);

            var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            var builder = new Notification.Builder(context)
                .SetContentTitle(title)
                .SetContentIntent(contentIntent)
                .SetAutoCancel(true)
                .SetSmallIcon(context.ApplicationInfo.Icon)
                .SetContentText(content);
            
            // Notify with an id that is already showing replaces that notification rather than
            // adding another.
            notificationManager.Notify(notificationId, builder.Build());
        }
	}
}

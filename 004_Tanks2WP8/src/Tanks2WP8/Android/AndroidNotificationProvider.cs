/*
 * Connects Android push registration through PushClient to the INotificationProvider interface.
 * The constructor checks the device and manifest and publishes itself as the static Instance.
 * RegisterChannel and Close register and unregister via Activity1.Instance. RegistrationSucceeded
 * and OnToastReceived turn incoming strings into events.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PushSharp.Client;
using Tanks2WP8.Notifications;
using PushSharp.ClientSample.MonoForAndroid;

namespace Tanks2WP8.Android
{
    public class AndroidNotificationProvider : INotificationProvider
    {
        public AndroidNotificationProvider(Context context)
        {
            PushClient.CheckDevice(context);
            PushClient.CheckManifest(context);
            // Each construction overwrites Instance, so the latest provider is the one reachable
            // statically.
            Instance = this;
        }

        public static AndroidNotificationProvider Instance{ get; private set; }

        public void RegisterChannel(string channelName)
        {
            // channelName is ignored; no token is returned here, it is reported through
            // RegistrationSucceeded.
            PushClient.Register(Activity1.Instance, PushHandlerBroadcastReceiver.SENDER_IDS);
        }

        public event EventHandler<ChannelTokenChangedEventArgs> ChannelTokenChanged;
        public void RegistrationSucceeded(string token)
        {
            // With no subscribers the token is simply dropped.
            if (ChannelTokenChanged != null)
            {
                ChannelTokenChanged(this, new ChannelTokenChangedEventArgs(){ChannelToken = token});
            }
        }

        /// <summary>
        /// Intentionally a no-op on Android; the count is ignored.
        /// </summary>
        public void UpdateLocalTileCount(int count)
        {
            
        }

        public void Close()
        {
            PushClient.UnRegister(Activity1.Instance);
        }

        public event EventHandler<ToastReceivedEventArgs> ToastReceived;
        public void OnToastReceived(string param)
        {
            // Without a handler the toast parameter is discarded.
            if (ToastReceived != null)
                ToastReceived(this, new ToastReceivedEventArgs(){Params = param});
        }
    }
}

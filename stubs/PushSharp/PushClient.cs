// Stands in for PushSharp.Client, the GCM push client for Mono for Android: PushClient and the bases of
// the app's push receiver and service. Only the members the app calls. No push server is reached:
// registration hands the app's push service a token made here, and no message ever arrives.
using System;
using System.Linq;
using Android.App;
using Android.Content;

namespace PushSharp.Client
{
    public static class PushClient
    {
        /// <summary>
        /// One token for this device for the run.
        /// </summary>
        private static readonly string Token = Guid.NewGuid().ToString("N");

        public static void CheckDevice(Context context)
        {
        }

        public static void CheckManifest(Context context)
        {
        }

        public static void Register(Context context, params string[] senderIds)
        {
            CreateService(context).Registered(context, Token);
        }

        public static void UnRegister(Context context)
        {
            CreateService(context).Unregistered(context, Token);
        }

        /// <summary>
        /// Android starts the push service the app declares with [Service].
        /// </summary>
        private static PushHandlerServiceBase CreateService(Context context)
        {
            var serviceType = context.GetType().Assembly.GetTypes().First(t =>
                t.IsSubclassOf(typeof(PushHandlerServiceBase)) && t.IsDefined(typeof(ServiceAttribute), false));
            return (PushHandlerServiceBase)Activator.CreateInstance(serviceType);
        }
    }

    public abstract class PushHandlerBroadcastReceiverBase<TService> where TService : PushHandlerServiceBase
    {
    }

    public abstract class PushHandlerServiceBase
    {
        protected PushHandlerServiceBase(params string[] senderIds)
        {
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnMessage(Context context, Intent intent);

        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        protected abstract void OnError(Context context, string errorId);

        internal void Registered(Context context, string registrationId)
        {
            OnRegistered(context, registrationId);
        }

        internal void Unregistered(Context context, string registrationId)
        {
            OnUnRegistered(context, registrationId);
        }
    }
}

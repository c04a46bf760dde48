/*
 * Lazily creates one shared manager, which on first access subscribes to the platform notification
 * provider's token-changed and toast events. When a channel token changes, a background task sends
 * it to the server through NetworkOperations.RegisterNotificationChannel, but only if a user ID
 * exists and the device is online. When a toast arrives, its query string is parsed and MovePlayed
 * is raised for each valid game GUID. RegisterForNotifications opens the channel under the same
 * user and online conditions plus the enabled setting, and SettingsChanged either re-registers or
 * closes the channel.
 */
using System;
using System.Threading.Tasks;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Notifications
{
    public class NotificationManager
    {
        public event EventHandler<MovePlayedEventArgs> MovePlayed;

        private static NotificationManager _instance;
        public static NotificationManager Instance
        {
            get
            {
                // The static handlers are attached only here, once, and after _instance is
                // assigned, so they can use _instance directly.
                if (_instance == null)
                {
                    _instance = new NotificationManager();
                    PlatformDependencies.NotificationProvider.ChannelTokenChanged += OnChannelTokenChanged;
                    PlatformDependencies.NotificationProvider.ToastReceived += OnToastReceived;
                }
                return _instance;
            }
        }

        private static void OnToastReceived(
            object sender, ToastReceivedEventArgs toastReceivedEventArgs)
        {
            // For example, "/Page?game=G&amp;x=1" splits into two parts; text with no '?' or more
            // than one '?' is ignored.
            var strs = toastReceivedEventArgs.Params.Split('?');
            if (strs.Length != 2)
                return;

            var paramString = strs[1];
            if (string.IsNullOrEmpty(paramString))
                return;

            // Escaped ampersands are turned back into '&' before splitting, so "x=1&amp;game=G"
            // yields the pairs "x=1" and "game=G".
            paramString = paramString.Replace("&amp;", "&");
            var paramsList = paramString.Split('&');
            foreach (var param in paramsList)
            {
                var keyVal = param.Split('=');
                Guid gameId;
                // Only a pair with exactly one '=', the key "game" and a parseable GUID is used;
                // each matching pair raises its own event, so repeated game keys raise the event
                // more than once.
                if (keyVal.Length == 2 && keyVal[0] == "game" && Guid.TryParse(keyVal[1], out gameId))
                {
                    if (_instance.MovePlayed != null)
                        _instance.MovePlayed(_instance, new MovePlayedEventArgs { GameId = gameId});
                }
            }
        }

        private static void OnChannelTokenChanged(
            object sender, ChannelTokenChangedEventArgs channelTokenChangedEventArgs)
        {
            // Runs on the thread pool so the provider's event is not blocked; nothing awaits this
            // task, so exceptions are logged here.
            Task.Run(async () =>
            {
                try
                {
                    await NotificationManager.Instance.UpdateChannelTokenAsync(
                        channelTokenChangedEventArgs.ChannelToken);
                }
                catch (Exception e)
                {
                    Tanks2Engine.Utilities.Logger.Instance.LogUnexpectedException("OnChannelTokenChanged", e);
                }
            });

        }

        private async Task UpdateChannelTokenAsync(String channelToken)
        {
            // Nothing is sent with no user or while offline, and the token is not kept for a later
            // retry.
            if (!PlatformDependencies.Settings.UserId.HasValue || !PlatformDependencies.Networking.IsOnline)
                return;

            try
            {
                await NetworkOperations.RegisterNotificationChannel(
                    PlatformDependencies.Settings.UserId.Value,
                    PlatformDependencies.Settings.DeviceId,
                    channelToken);
            }
            catch
            {
                
            }
        }

        public void RegisterForNotifications()
        {
            // All three conditions must hold; exceptions from the provider are logged rather than
            // passed to the caller.
            if (PlatformDependencies.Settings.UserId.HasValue && PlatformDependencies.Networking.IsOnline && PlatformDependencies.Settings.NotificationsAreEnabled)
            {
                try
                {
                    PlatformDependencies.NotificationProvider.RegisterChannel(NotificationConstants.SteelTacticsChannelName);
                }
                catch (Exception e)
                {
                    Tanks2Engine.Utilities.Logger.Instance.LogUnexpectedException("RegisterForNotifications", e);
                }
            }
        }

        /// <summary>
        /// Call after the notification setting changes: enabling re-runs the registration checks,
        /// while disabling closes the provider whatever the user or network state.
        /// </summary>
        public void SettingsChanged()
        {
            if (PlatformDependencies.Settings.NotificationsAreEnabled)
            {
                this.RegisterForNotifications();
            }
            else
            {
                PlatformDependencies.NotificationProvider.Close();
            }
        }
    }
}

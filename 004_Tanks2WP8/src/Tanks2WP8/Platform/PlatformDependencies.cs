/*
 * Acts as a static registry through which shared code reaches platform services such as settings,
 * networking, sound, storage, purchases and game services. Every property is a public settable
 * static left at its default until startup code assigns it, except NotificationsAreSupported,
 * which the static constructor sets to true.
 */
using System.Collections.Generic;
using Tanks2WP8.Notifications;

namespace Tanks2WP8.Platform
{
    public static class PlatformDependencies
    {
        /// <summary>
        /// Runs before first access to any member, so the flag reads true unless a platform later
        /// sets it to false.
        /// </summary>
        static PlatformDependencies()
        {
            NotificationsAreSupported = true;
        }

        public static ISettings Settings { get; set; }

        public static IDebugging Debugging { get; set; }

        public static INetworking Networking { get; set; }

        public static INotificationProvider NotificationProvider { get; set; }

        public static INavigation Navigation { get; set; }

        public static ISoundProvider SoundProvider { get; set; }

        public static ILocalGameStore GameStore { get; set; }

        public static IEarnableStore EarnableStore { get; set; }

        public static IPlatformUiFactory UiFactory { get; set; }

        public static NetworkTypes.OsPlatform Platform { get; set; }
        
        public static IContactInfo ContactInfo { get; set; }

        public static IList<int> AssetsAvailable { get; set; }

        public static IInAppPurchase InAppPurchase { get; set; }

        public static IPlatformGameServices GameServices { get; set; }

        public static bool FadeInIsBroken { get; set; }

        public static bool NotificationsAreSupported { get; set; }
    }
}

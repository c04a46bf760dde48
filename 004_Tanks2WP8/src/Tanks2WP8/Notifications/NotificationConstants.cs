/*
 * Holds the channel name that is passed to the platform provider when notifications are
 * registered.
 */
namespace Tanks2WP8.Notifications
{
    public static class NotificationConstants
    {
        public static readonly string SteelTacticsChannelName = "FenleRia.SteelTactics";
    }
}

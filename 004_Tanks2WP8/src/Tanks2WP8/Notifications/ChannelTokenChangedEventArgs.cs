/*
 * Event data that carries a notification channel's name and its current token.
 */
using System;

namespace Tanks2WP8.Notifications
{
    public class ChannelTokenChangedEventArgs : EventArgs
    {
        public String ChannelName { get; set; }


        public String ChannelToken { get; set; }
    }
}

/*
 * Platform push contract: register a named channel, set the tile count, close, and raise
 * token-change and toast events.
 */
using System;

namespace Tanks2WP8.Notifications
{
    public interface INotificationProvider
    {
        void RegisterChannel(string channelName);
        void UpdateLocalTileCount(int count);
        void Close();

        event EventHandler<ChannelTokenChangedEventArgs> ChannelTokenChanged;
        event EventHandler<ToastReceivedEventArgs> ToastReceived;
    }
}

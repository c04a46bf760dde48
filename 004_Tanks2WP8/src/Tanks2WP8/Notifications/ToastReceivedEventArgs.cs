/*
 * Event data that carries a received toast's parameter string, which is parsed for game IDs.
 */
using System;

namespace Tanks2WP8.Notifications
{
    public class ToastReceivedEventArgs : EventArgs
    {
        public String Params { get; set; }
    }
}

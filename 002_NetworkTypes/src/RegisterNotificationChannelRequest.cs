/*
 * Request that registers a notification token string for one user Guid.
 */
using System;

namespace NetworkTypes
{
    public class RegisterNotificationChannelRequest : RequestBase
    {
        public RegisterNotificationChannelRequest() { }
        public Guid UserId { get; set; }
        public String NotificationToken { get; set; }
    }
}

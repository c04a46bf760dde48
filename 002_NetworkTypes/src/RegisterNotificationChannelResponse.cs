/*
 * Response that holds only the inherited ResponseCode field.
 */
namespace NetworkTypes
{
    public class RegisterNotificationChannelResponse : ResponseBase
    {
        public RegisterNotificationChannelResponse() { }
    }
}

/*
 * Response that carries nothing beyond the inherited ResponseCode.
 */
namespace NetworkTypes
{
    public class PostMessageResponse : ResponseBase
    {
        public PostMessageResponse() { }
    }
}

/*
 * Response with no fields beyond the inherited ResponseCode.
 */
namespace NetworkTypes
{
    public class PlayMoveResponse : ResponseBase
    {
        public PlayMoveResponse() { }
    }
}

/*
 * Response with no fields beyond the ResponseCode inherited from ResponseBase.
 */
namespace NetworkTypes
{
    public class ClearGameResponse : ResponseBase
    {
        public ClearGameResponse() { }
    }
}

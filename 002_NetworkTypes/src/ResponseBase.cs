/*
 * Base class for every response type here, holding one int ResponseCode that its type does not tie
 * to the enum. An unset code reads 0, which is the value of ResponseCode.Succeeded.
 */
namespace NetworkTypes
{
    public class ResponseBase
    {
        public ResponseBase() { }
        public int ResponseCode { get; set; }
    }
}

/*
 * Response that returns a single GameSummary alongside the inherited ResponseCode.
 */
namespace NetworkTypes
{
    public class NewGameResponse : ResponseBase
    {
        public NewGameResponse() { }
        public GameSummary Summary { get; set; }
    }
}

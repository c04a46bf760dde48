/*
 * Response that returns seconds played, wins and losses as plain ints.
 */
namespace NetworkTypes
{
    public class UpdateStatsResponse : ResponseBase
    {
        public UpdateStatsResponse() { }
        public int SecondsPlayed { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
    }
}

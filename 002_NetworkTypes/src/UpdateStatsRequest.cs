/*
 * Request that sends changes to one user's seconds played, wins and losses as ints.
 */
using System;

namespace NetworkTypes
{
    public class UpdateStatsRequest : RequestBase
    {
        public UpdateStatsRequest() { }
        public Guid UserId { get; set; }
        public int ChangeInSecondsPlayed { get; set; }
        public int ChangeInWins { get; set; }
        public int ChangeInLosses { get; set; }
    }
}

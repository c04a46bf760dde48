/*
 * Response with a Matched flag plus the same summary, state and previous-action fields as
 * FetchGameResponse, but no message list. Matched reads false if it is never set.
 */
using System;
using System.Collections.Generic;

namespace NetworkTypes
{
    public class MatchMeResponse : ResponseBase
    {
        public MatchMeResponse() { }
        public Boolean Matched { get; set; }
        public GameSummary Summary { get; set; }
        public String PreviousState { get; set; }
        public List<String> PreviousActions { get; set; }
        public String CurrentState { get; set; }
    }
}

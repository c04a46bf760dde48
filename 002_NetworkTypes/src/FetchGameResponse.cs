/*
 * Response for one game, holding a GameSummary, the previous and current state strings, a list of
 * previous action strings and a list of GameMessage entries. Both lists start null.
 */
using System;
using System.Collections.Generic;

namespace NetworkTypes
{
    public class FetchGameResponse : ResponseBase
    {
        public FetchGameResponse() { }
        public GameSummary Summary { get; set; }
        public String PreviousState { get; set; }
        public List<String> PreviousActions { get; set; }
        public String CurrentState { get; set; }
        public List<GameMessage> Messages { get; set; }
    }
}

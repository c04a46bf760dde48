/*
 * Request that submits a move, holding player and game Guids, a move number, a list of action
 * strings, the final state string and int status, and both city point counts. FinalStatus is a
 * plain int, not tied by type to GameStatus.
 */
using System;
using System.Collections.Generic;

namespace NetworkTypes
{
    public class PlayMoveRequest : RequestBase
    {
        public PlayMoveRequest() { }
        public Guid PlayerId { get; set; }
        public Guid GameId { get; set; }
        public int MoveNumber { get; set; }
        public List<String> Actions { get; set; }
        public String FinalState { get; set; }
        public int FinalStatus { get; set; }
        public int Player1CityPoints { get; set; }
        public int Player2CityPoints { get; set; }
    }
}

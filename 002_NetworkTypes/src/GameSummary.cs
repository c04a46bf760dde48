/*
 * Summary of one game: a player index, the opponent's name, public id, seconds played, wins and
 * losses, the move number, map name, game id, status, both city point counts and a last-played
 * time. Status is a plain int, so its type does not restrict it to GameStatus values.
 */
using System;

namespace NetworkTypes
{
    public class GameSummary
    {
        public GameSummary() { }
        public int PlayerIndex { get; set; }
        public String OpponentName { get; set; }
        public Guid OpponentPublicId { get; set; }
        public int OpponentSecondsPlayed { get; set; }
        public int OpponentWins { get; set; }
        public int OpponentLosses { get; set; }
        public int MoveNumber { get; set; }
        public String MapName { get; set; }
        public Guid GameId { get; set; }
        public int Status { get; set; }
        public int Player1CityPoints { get; set; }
        public int Player2CityPoints { get; set; }
        public DateTime LastPlayed { get; set; }

        public int RuleSetVerion { get; set; }
    }
}

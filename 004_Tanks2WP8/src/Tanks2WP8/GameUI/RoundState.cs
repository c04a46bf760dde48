/*
 * Holds one round's data: the game state and the actions that led from the previous state to the
 * current one, the local player's index, the opponent's identity and stats, the game and rule-set
 * ids, and messages. It has no behavior, and the empty constructor leaves every property at its
 * default, so both lists start as null.
 */
using System;
using System.Collections.Generic;
using NetworkTypes;
using Tanks2Engine.Actions;
using Tanks2Engine.AI;
using Tanks2Engine.Game;

namespace Tanks2WP8.GameUI
{
    public class RoundState
    {
        public RoundState()
        {
        }

        public GameData PreviousState { get; set; }
        public List<GameAction> PreviousActions { get; set; }
        public GameData CurrentState { get; set; }
        public int PlayerIndex { get; set; }
        public bool IsAiOpponent { get; set; }
        public AiSkillLevel AiSkillLevel { get; set; }
        public string OpponentName { get; set; }
        public Guid OpponentPublicId { get; set; }
        public Guid GameId { get; set; }
        public int RuleSetVerion { get; set; }
        public DateTime LastPlayed { get; set; }
        public List<GameMessage> Messages { get; set; }
        public int OpponentSecondsPlayed { get; set; }
        public int OpponentWins { get; set; }
        public int OpponentLosses { get; set; }
    }
}

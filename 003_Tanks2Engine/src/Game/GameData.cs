/*
 * Holds the full state of a two-player match and moves it from turn to turn. Per-player data
 * (stats, captured positions) sits in two-element arrays indexed by player 0 or 1, and
 * CurrentPlayer derives whose turn it is from MoveNumber. AdvanceToNextTurn reads
 * ComputeEndTurnData first, then checks for resignation or a win, clears turn flags, pays the
 * ending player and increments MoveNumber. TriggerWin and TriggerResign read CurrentPlayer, so
 * they must run before MoveNumber changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Config;
using Tanks2Engine.Maps;
using Tanks2Engine.Objectives;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;

namespace Tanks2Engine.Game
{
    public class GameData
    {
        public PlayerStats[] PlayerStats { get; set; }
        public List<Unit> Units { get; private set; }
        public List<GameAction> ActionsPlayed { get; private set; }
        public List<MapPosition>[] CapturedPositions { get; private set; }
        public Map Map { get; set; }
        public GameStatus Status { get; set; }
        public int MoveNumber { get; set; }

        public GameData()
        {
            // Both arrays always have exactly two entries; index 0 is player 1 and index 1 is
            // player 2, matching CurrentPlayer and the Player1/Player2 statuses.
            PlayerStats = new PlayerStats[] { new PlayerStats(), new PlayerStats() };
            PlayerStats[0].Money = GameConfig.Instance.InitialMoneyForPlayer1;
            PlayerStats[1].Money = GameConfig.Instance.InitialMoneyForPlayer2;
            Units = new List<Unit>();
            ActionsPlayed = new List<GameAction>();
            CapturedPositions = new List<MapPosition>[] { new List<MapPosition>(), new List<MapPosition>() };
            Status = GameStatus.InProgress;
        }

        /// <summary>
        /// Produces a copy whose stats, units and actions are cloned one by one, so changes to the
        /// copy do not reach this instance through those lists. Map is assigned rather than cloned.
        /// </summary>
        public GameData Clone()
        {
            GameData result =
                new GameData()
                {
                    Map = this.Map,
                    Status = this.Status,
                    MoveNumber = this.MoveNumber
                };

            // The constructor's initial money is overwritten here by the cloned stats.
            result.PlayerStats[0] = PlayerStats[0].Clone();
            result.PlayerStats[1] = PlayerStats[1].Clone();
            result.Units.AddRange(Units.Select(u => u.Clone()));
            // New lists are built, but they hold the same position entries as the source lists.
            result.CapturedPositions[0].AddRange(this.CapturedPositions[0]);
            result.CapturedPositions[1].AddRange(this.CapturedPositions[1]);
            result.ActionsPlayed.AddRange(this.ActionsPlayed.Select(a => a.Clone()));

            return result;
        }

        public override string ToString()
        {
            return "Game (" + Status + ") - Move " + MoveNumber + ", " + PlayerStats[0].CityPoints + " to " + PlayerStats[1].CityPoints;
        }

        /// <summary>
        /// Even moves belong to player 0 and odd moves to player 1; for example, MoveNumber 5 gives
        /// 5 % 2 = 1.
        /// </summary>
        public int CurrentPlayer
        {
            get
            {
                return MoveNumber % 2;
            }
        }

        /// <summary>
        /// Only computes the ending player's rewards and changes no state, so it can also preview a
        /// turn's earnings.
        /// </summary>
        public EndTurnData ComputeEndTurnData()
        {
            EndTurnData result = new EndTurnData()
            {
                CitiesOccupied = new List<MapPosition>(),
                PowerEarned = GameConfig.Instance.PowerForFinishingATurn,
            };

            if ((PlayerStats[CurrentPlayer].PassivePerk == PassivePerk.PowerBoost) ||
                (PlayerStats[CurrentPlayer].PassivePerk == PassivePerk.All))
            {
                // The (int) cast drops the fraction: a multiplier of 1.5 on 5 power yields 7.
                result.PowerEarned = (int)(GameConfig.Instance.PowerBoostMultiplier * result.PowerEarned);
            }

            if ((PlayerStats[CurrentPlayer].PassivePerk == PassivePerk.Banker) ||
                (PlayerStats[CurrentPlayer].PassivePerk == PassivePerk.All))
            {
                // Interest is computed on money held before this turn's payout; with 200 money and
                // a 0.1 rate that is 20, and the base amount is added after.
                result.MoneyEarned = (int)(PlayerStats[CurrentPlayer].Money * GameConfig.Instance.BankerPerkInterestRate);
            }

            result.MoneyEarned += GameConfig.Instance.BaseMoneyEarnedPerTurn;

            // Only captured positions whose terrain is City count, so a captured barracks adds no
            // city points.
            foreach (MapPosition position in CapturedPositions[CurrentPlayer])
            {
                if (Map[position] == TerrainType.City)
                {
                    result.CitiesOccupied.Add(position);
                }
            }

            return result;
        }

        public void AdvanceToNextTurn(bool resign)
        {
            // Computed before any change, so the rewards reflect the state at the moment the turn
            // ends.
            EndTurnData data = ComputeEndTurnData();
            // City points are added even when the player resigns.
            PlayerStats[CurrentPlayer].CityPoints += data.CitiesOccupied.Count;

            if (resign)
            {
                TriggerResign();
            }
            else
            {
                if (PlayerStats[CurrentPlayer].CityPoints >= GameConfig.Instance.CityPointsToWin)
                {
                    TriggerWin();
                }

                // Check to win because there aren't any more enemy units.
                if (Status == GameStatus.InProgress)
                {
                    // Walls are owned by -1, so they never count as units of either player.
                    int otherPlayer = 1 - CurrentPlayer;
                    bool otherPlayerHasUnits = false;
                    foreach (Unit unit in Units)
                    {
                        if (unit.Owner == otherPlayer)
                        {
                            otherPlayerHasUnits = true;
                            break;
                        }
                    }

                    if (!otherPlayerHasUnits)
                    {
                        // If the map has no barracks at all, this stays true and the player wins
                        // as soon as the opponent has no units.
                        bool allBarracksCaptured = true;
                        // The break below leaves only the inner loop; this condition stops the
                        // outer one.
                        for (int x = 0; (allBarracksCaptured) && (x < Map.Width); ++x)
                        {
                            for (int y = 0; y < Map.Height; ++y)
                            {
                                if ((Map[x, y] == TerrainType.Barracks) &&
                                    (!CapturedPositions[CurrentPlayer].Contains(new MapPosition(x, y))))
                                {
                                    allBarracksCaptured = false;
                                    break;
                                }
                            }
                        }

                        if (allBarracksCaptured)
                        {
                            TriggerWin();
                        }
                    }
                }
            }

            // Clear actions played.
            ActionsPlayed = new List<GameAction>();

            // Reset the turn flags of the current player's units.
            foreach (Unit unit in Units.Where(u => u.Owner == CurrentPlayer))
            {
                // Magnetized and Hover last to the end of their owner's turn: they are cleared for
                // the player ending the turn, before MoveNumber changes whose turn it is.
                unit.Flags &= ~UnitFlags.ClearAtEndFlags;
            }

            // Earn money and power.
            PlayerStats[CurrentPlayer].Money += data.MoneyEarned;
            PlayerStats[CurrentPlayer].Power += data.PowerEarned;
            // Switches CurrentPlayer to the opponent. This also happens after a win or a
            // resignation, so the move count still advances.
            MoveNumber++;

            // Clear entrenchment of the units whose turn begins.
            foreach (Unit unit in Units.Where(u => u.Owner == CurrentPlayer))
            {
                unit.Flags &= ~UnitFlags.ClearAtStartFlags;
            }
        }

        /// <summary>
        /// Creates the objective list on first use. Single-instance objectives are recorded at most
        /// once per player, while all others are appended again on every call.
        /// </summary>
        public void TriggerGameObjective(int player, GameObjective gameObjective)
        {
            if (PlayerStats[player].ObjectivesEarned == null)
            {
                PlayerStats[player].ObjectivesEarned = new List<GameObjective>();
            }

            if ((!GameObjectiveInfo.GetInfo(gameObjective).IsSingleInstance) ||
                (!PlayerStats[player].ObjectivesEarned.Contains(gameObjective)))
            {
                PlayerStats[player].ObjectivesEarned.Add(gameObjective);
            }
        }

        private void TriggerWin()
        {
            // The player ending the turn wins, because this runs before MoveNumber is incremented.
            Status = (CurrentPlayer == 0) ? GameStatus.Player1Won : GameStatus.Player2Won;
            TriggerGameObjective(CurrentPlayer, GameObjective.BeatOpponent);
            TriggerGameObjective(1 - CurrentPlayer, GameObjective.LoseGame);
        }

        private void TriggerResign()
        {
            Status = (CurrentPlayer == 0) ? GameStatus.Player1Resigned : GameStatus.Player2Resigned;
            // Below this move count, resigning changes only the status and awards no objectives.
            if (MoveNumber > 9)
            {
                TriggerGameObjective(1 - CurrentPlayer, GameObjective.BeatOpponent);
                // The resigning player is credited with a loss only if they had earned at least
                // one city point.
                if (PlayerStats[CurrentPlayer].CityPoints > 0)
                {
                    TriggerGameObjective(CurrentPlayer, GameObjective.LoseGame);
                }
            }
        }
    }
}

/*
 * Maps each game objective to its XP and coin rewards, with separate values for single-player and
 * multiplayer games. The table is built once in a static dictionary. The static helpers index it
 * directly and choose the multiplayer or single-player field by a flag. XP passes through a shared
 * multiplier and integer truncation, while coins are returned as stored.
 */
namespace Tanks2Engine.Objectives
{
    using System.Collections.Generic;

    public class GameObjectiveInfo
    {
        #region Static fields
        /// <summary>
        /// Most entries give double the XP in multiplayer, e.g. Destroy gives 10 or 20, but
        /// BeatOpponent (400 vs 1000) and WinWithMoreCities (300 vs 800) do not. Only those two
        /// entries set coins; every other objective leaves both coin fields at 0.
        /// </summary>
        private static readonly Dictionary<GameObjective, GameObjectiveInfo> Objectives = new Dictionary<GameObjective, GameObjectiveInfo>
        {
            {
                GameObjective.LoseGame, new GameObjectiveInfo
                {
                    SinglePlayerXp = 50,
                    MultiplayerXp = 100,
                    IsSingleInstance = true
                }
            },
            {
                GameObjective.BeatOpponent, new GameObjectiveInfo
                {
                    SinglePlayerXp = 400,
                    SinglePlayerCoins = 5,
                    MultiplayerXp = 1000,
                    MultiplayerCoins = 10,
                    IsSingleInstance = true
                }
            },
            {
                GameObjective.WinWithMoreCities, new GameObjectiveInfo
                {
                    SinglePlayerXp = 300,
                    SinglePlayerCoins = 3,
                    MultiplayerXp = 800,
                    MultiplayerCoins = 7,
                    IsSingleInstance = true
                }
            },
            {
                GameObjective.CaptureCities, new GameObjectiveInfo
                {
                    SinglePlayerXp = 5,
                    MultiplayerXp = 10,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.FillRow, new GameObjectiveInfo
                {
                    SinglePlayerXp = 5,
                    MultiplayerXp = 10,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.FillMap, new GameObjectiveInfo
                {
                    SinglePlayerXp = 5,
                    MultiplayerXp = 10,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.Destroy, new GameObjectiveInfo
                {
                    SinglePlayerXp = 10,
                    MultiplayerXp = 20,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.EarnCoins, new GameObjectiveInfo
                {
                    SinglePlayerXp = 25,
                    MultiplayerXp = 50,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.EarnPower, new GameObjectiveInfo
                {
                    SinglePlayerXp = 50,
                    MultiplayerXp = 100,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.MultiCapture, new GameObjectiveInfo
                {
                    SinglePlayerXp = 150,
                    MultiplayerXp = 300,
                    IsSingleInstance = false
                }
            },
            {
                GameObjective.CreateBases, new GameObjectiveInfo
                {
                    SinglePlayerXp = 100,
                    MultiplayerXp = 200,
                    IsSingleInstance = true
                }
            }
        };

        /// <summary>
        /// Scales every XP reward before truncation. At 1.0 values pass through unchanged; at 1.25
        /// a single-player Destroy would give 12.5, which the int cast truncates to 12.
        /// </summary>
        private static readonly double _BetaXpModifier = 1.0;
        #endregion

        public int SinglePlayerXp { get; private set; }
        public int MultiplayerXp { get; private set; }
        public int SinglePlayerCoins { get; private set; }
        public int MultiplayerCoins { get; private set; }
        public bool IsSingleInstance { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException for an objective with no entry; the two reward helpers below
        /// index the dictionary the same way and throw in the same case.
        /// </summary>
        public static GameObjectiveInfo GetInfo(GameObjective objective)
        {
            return Objectives[objective];
        }

        /// <summary>
        /// Picks MultiplayerXp when isMultiplayer is true and SinglePlayerXp otherwise; e.g.
        /// EarnPower yields 100 or 50 at the current modifier.
        /// </summary>
        public static int GetXpForObjective(GameObjective objective, bool isMultiplayer)
        {
            if (isMultiplayer)
                return (int)(Objectives[objective].MultiplayerXp * _BetaXpModifier);
            return (int)(Objectives[objective].SinglePlayerXp * _BetaXpModifier);
        }

        /// <summary>
        /// Not scaled by the XP modifier, so coin rewards stay exactly as tabled; objectives
        /// without coins return 0 in either mode, e.g. Destroy.
        /// </summary>
        public static int GetCoinsForObjective(GameObjective objective, bool isMultiplayer)
        {
            if (isMultiplayer)
                return Objectives[objective].MultiplayerCoins;
            return Objectives[objective].SinglePlayerCoins;
        }
    }
}

using NetworkTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tanks2Engine.Actions;
using Tanks2Engine.NetworkHelpers;
using Tanks2Engine.Utilities;
using Tanks2WP8.Data;
using Tanks2WP8.GameUI;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    /// <summary>
    /// Keeps the games against the computer as JSON SavedGame files, "Games/&lt;gameId&gt;.txt", and the
    /// actions of unfinished turns as PartialActions files, "PartialActions/&lt;gameId&gt;_&lt;move&gt;.txt",
    /// in the personal folder. One lock covers every file and the cached list of games.
    /// </summary>
    public class AndroidGameStore : ILocalGameStore
    {
        private readonly object _lock = new object();

        /// <summary>
        /// Null until read; a save or delete drops it, so the next read makes a new list.
        /// </summary>
        private List<GameSummary> _localGames;

        public void Reset()
        {
            lock (_lock)
            {
                _localGames = null;
            }
        }

        /// <summary>
        /// Called every frame, and the games screen compares the result by reference, so the same
        /// list comes back until something changes.
        /// </summary>
        public List<GameSummary> LocalGames()
        {
            lock (_lock)
            {
                if (_localGames == null)
                {
                    _localGames = new List<GameSummary>();
                    if (Directory.Exists(GamesPath))
                    {
                        foreach (var file in Directory.EnumerateFiles(GamesPath))
                        {
                            // A file that fails to parse is left out, and the others still load.
                            try
                            {
                                _localGames.Add(JsonConvert.DeserializeObject<SavedGame>(File.ReadAllText(file)).Summary);
                            }
                            catch (Exception e)
                            {
                                Logger.Instance.LogUnexpectedException("AndroidGameStore.LocalGames", e);
                            }
                        }
                    }
                }

                return _localGames;
            }
        }

        /// <summary>
        /// A failure (no such game) faults the task; the caller shows the error.
        /// </summary>
        public Task<RoundState> FetchGame(Guid gameId)
        {
            return Task.Run(() =>
                {
                    SavedGame saved;
                    lock (_lock)
                    {
                        saved = JsonConvert.DeserializeObject<SavedGame>(File.ReadAllText(GetGamePath(gameId)));
                    }

                    var summary = saved.Summary;
                    return new RoundState
                    {
                        GameId = gameId,
                        // The previous state is the one the last turn was played from.
                        PreviousState = NetworkTypeConversion.CovertToGameData(saved.PreviousState, saved.PreviousActions,
                            summary.MapName, summary.MoveNumber - 1, (int)GameStatus.InProgress),
                        PreviousActions = NetworkTypeConversion.ConvertToActions(saved.PreviousActions),
                        CurrentState = NetworkTypeConversion.CovertToGameData(saved.CurrentState, null,
                            summary.MapName, summary.MoveNumber, summary.Status),
                        // Only games against the computer are kept here.
                        IsAiOpponent = true,
                        AiSkillLevel = saved.SkillLevel,
                        PlayerIndex = summary.PlayerIndex,
                        OpponentName = summary.OpponentName,
                        OpponentPublicId = summary.OpponentPublicId,
                        RuleSetVerion = summary.RuleSetVerion,
                        LastPlayed = summary.LastPlayed,
                        OpponentSecondsPlayed = summary.OpponentSecondsPlayed,
                        OpponentWins = summary.OpponentWins,
                        OpponentLosses = summary.OpponentLosses
                    };
                });
        }

        public Task SaveGame(Guid gameId, RoundState roundState)
        {
            return WriteLocked("Saving local game", () =>
                {
                    var current = roundState.CurrentState;
                    var saved = new SavedGame
                    {
                        Summary = new GameSummary
                        {
                            GameId = gameId,
                            PlayerIndex = roundState.PlayerIndex,
                            OpponentName = roundState.OpponentName,
                            OpponentPublicId = roundState.OpponentPublicId,
                            OpponentSecondsPlayed = roundState.OpponentSecondsPlayed,
                            OpponentWins = roundState.OpponentWins,
                            OpponentLosses = roundState.OpponentLosses,
                            MoveNumber = current.MoveNumber,
                            MapName = current.Map.CanonicalName,
                            Status = (int)current.Status,
                            Player1CityPoints = current.PlayerStats[0].CityPoints,
                            Player2CityPoints = current.PlayerStats[1].CityPoints,
                            LastPlayed = roundState.LastPlayed,
                            RuleSetVerion = roundState.RuleSetVerion
                        },
                        PreviousState = NetworkOperations.SerializeGameState(roundState.PreviousState),
                        PreviousActions = NetworkTypeConversion.SerializeActions(roundState.PreviousActions),
                        CurrentState = NetworkOperations.SerializeGameState(current),
                        SkillLevel = roundState.AiSkillLevel
                    };

                    Directory.CreateDirectory(GamesPath);
                    File.WriteAllText(GetGamePath(gameId), JsonConvert.SerializeObject(saved));
                    _localGames = null;
                });
        }

        public Task DeleteGame(Guid gameId)
        {
            return WriteLocked("Deleting local game", () =>
                {
                    // Deleting a game that has no file does nothing.
                    if (File.Exists(GetGamePath(gameId)))
                    {
                        File.Delete(GetGamePath(gameId));
                        _localGames = null;
                    }
                });
        }

        /// <summary>
        /// Null when nothing is stored for that move of the game; the load screen then opens the
        /// join screen.
        /// </summary>
        public Task<List<GameAction>> FetchPartialActions(Guid gameId, int moveNumber)
        {
            return Task.Run(() =>
                {
                    var path = GetPartialActionsPath(gameId, moveNumber);
                    lock (_lock)
                    {
                        if (!File.Exists(path))
                            return null;

                        var partialActions = JsonConvert.DeserializeObject<PartialActions>(File.ReadAllText(path));
                        return NetworkTypeConversion.ConvertToActions(partialActions.Actions);
                    }
                });
        }

        public Task SavePartialActions(Guid gameId, int moveNumber, List<GameAction> actions)
        {
            return WriteLocked("Saving partial actions", () =>
                {
                    var partialActions = new PartialActions { Actions = NetworkTypeConversion.SerializeActions(actions) };
                    Directory.CreateDirectory(PartialActionsPath);
                    File.WriteAllText(GetPartialActionsPath(gameId, moveNumber), JsonConvert.SerializeObject(partialActions));
                });
        }

        /// <summary>
        /// Removes the partial actions of every move of the game.
        /// </summary>
        public Task DeletePartialActions(Guid gameId)
        {
            return WriteLocked("Deleting partial actions", () =>
                {
                    if (Directory.Exists(PartialActionsPath))
                    {
                        foreach (var file in Directory.EnumerateFiles(PartialActionsPath, gameId + "_*.txt").ToList())
                            File.Delete(file);
                    }
                });
        }

        /// <summary>
        /// Runs the file work on the thread pool under the lock; a failure is logged.
        /// </summary>
        private Task WriteLocked(string context, Action work)
        {
            return Task.Run(() =>
                {
                    try
                    {
                        lock (_lock)
                        {
                            work();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.LogUnexpectedException(context, e);
                    }
                });
        }

        static string GetGamePath(Guid gameId)
        {
            return Path.Combine(GamesPath, gameId + ".txt");
        }

        static string GetPartialActionsPath(Guid gameId, int moveNumber)
        {
            return Path.Combine(PartialActionsPath, gameId + "_" + moveNumber + ".txt");
        }

        static string GamesPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Games"); }
        }

        static string PartialActionsPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PartialActions"); }
        }
    }
}

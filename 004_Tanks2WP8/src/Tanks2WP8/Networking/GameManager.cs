using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NetworkTypes;
using Tanks2WP8.GameUI;
using Tanks2WP8.Notifications;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Networking
{
    /// <summary>
    /// Holds the signed-in user's online games. Every change publishes a new list, since the games
    /// screen compares lists by reference. A fetch runs in the background and its result is taken
    /// in by Update, on the game thread.
    /// </summary>
    public class GameManager : GameComponent
    {
        private readonly object _lock = new object();
        private Task<List<GameSummary>> _fetchTask;

        public GameManager(Game game)
            : base(game)
        {
            Instance = this;
            Games = new List<GameSummary>();

            // An opponent's move changes the list, so it is fetched again.
            NotificationManager.Instance.MovePlayed += (s, e) => RefreshGameList();
            RefreshGameList();
        }

        public static GameManager Instance { get; private set; }

        public List<GameSummary> Games { get; private set; }

        public bool GamesListFetchInProgress
        {
            get { return _fetchTask != null; }
        }

        /// <summary>
        /// Null while there is no error.
        /// </summary>
        public string GamesListFetchError { get; private set; }

        /// <summary>
        /// Starts a fetch, unless no user is signed in, the device is offline or a fetch is
        /// already running.
        /// </summary>
        public void RefreshGameList()
        {
            lock (_lock)
            {
                var userId = PlatformDependencies.Settings.UserId;
                if (_fetchTask != null || userId == null || !PlatformDependencies.Networking.IsOnline)
                    return;

                _fetchTask = Task.Run(() => NetworkOperations.FetchGames(userId.Value));
            }
        }

        public override void Update(GameTime gameTime)
        {
            lock (_lock)
            {
                if (_fetchTask != null && _fetchTask.IsCompleted)
                {
                    // The last list stays up when a fetch fails.
                    if (_fetchTask.IsFaulted)
                    {
                        GamesListFetchError = "Couldn't load your online games.";
                    }
                    else
                    {
                        Games = _fetchTask.Result;
                        GamesListFetchError = null;
                    }

                    _fetchTask = null;
                }
            }
        }

        /// <summary>
        /// Called once a move is sent: the game now waits on the opponent.
        /// </summary>
        public void UpdateGame(RoundState roundState)
        {
            lock (_lock)
            {
                var game = Games.FirstOrDefault(g => g.GameId == roundState.GameId);
                if (game != null)
                {
                    game.MoveNumber = roundState.CurrentState.MoveNumber + 1;
                    game.LastPlayed = DateTime.UtcNow;
                    Games = new List<GameSummary>(Games);
                }
            }
        }

        /// <summary>
        /// Called once a finished game is cleared on the server.
        /// </summary>
        public void GameCompleted(Guid gameId)
        {
            lock (_lock)
            {
                Games = Games.Where(g => g.GameId != gameId).ToList();
            }
        }
    }
}

// A plain stand-in of the game's server: it answers the JSON POST endpoints NetworkOperations calls
// (under api/) and the news text (public/news.txt), keeping users and games in memory only. It also
// stands in for GCM: the push messages it keeps for a token are handed out at push/<token>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NetworkTypes;

namespace Tanks2Server
{
    /// <summary>
    /// Every answer is HTTP 200 with the outcome in ResponseCode, as the client expects. Game states
    /// and actions are kept as the strings the client sends.
    /// </summary>
    public class GameServer
    {
        private const string News = "Welcome to the local game server/Challenge a friend or tap MATCH ME";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, User> _usersByEmail = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, Game> _games = new Dictionary<Guid, Game>();
        private readonly Dictionary<string, List<Dictionary<string, string>>> _pushes = new Dictionary<string, List<Dictionary<string, string>>>();

        /// <summary>
        /// Port 0 takes any free port, so tests can run side by side.
        /// </summary>
        public GameServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
        }

        /// <summary>
        /// The value the game's TANKS2_SERVER setting takes to use this server.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// The push token last registered for the user of this e-mail (null if none), the one the
        /// server would push to.
        /// </summary>
        public string NotificationToken(string email)
        {
            User user;
            return _usersByEmail.TryGetValue(email, out user) ? user.NotificationToken : null;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // One request at a time, so the in-memory state needs no lock.
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string text;
            if (path == "/public/news.txt")
            {
                text = News;
            }
            else if (path.StartsWith("/push/"))
            {
                // The messages waiting for this token, handed out once.
                List<Dictionary<string, string>> messages;
                text = JsonConvert.SerializeObject(_pushes.Remove(path.Substring(6), out messages) ? messages : new List<Dictionary<string, string>>());
            }
            else
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                ResponseBase response;
                try
                {
                    response = Handle(path.StartsWith("/api/") ? path.Substring(5) : path, body);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(path + ": " + e.Message);
                    response = new ResponseBase() { ResponseCode = (int)ResponseCode.ServerError };
                }

                if (response == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }

                text = JsonConvert.SerializeObject(response);
                context.Response.ContentType = "application/json; charset=utf-8";
            }

            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private ResponseBase Handle(string api, string body)
        {
            switch (api)
            {
                case "users/provision": return Provision(Read<ProvisionRequest>(body));
                case "games/creategame": return CreateGame(Read<NewGameRequest>(body));
                case "users/fetchgamelist": return FetchGameList(Read<FetchGameListRequest>(body));
                case "games/fetchgame": return FetchGame(Read<FetchGameRequest>(body));
                case "games/matchme": return MatchMe(Read<MatchMeRequest>(body));
                case "games/playmove": return PlayMove(Read<PlayMoveRequest>(body));
                case "users/registernotificationchannel": return RegisterNotificationChannel(Read<RegisterNotificationChannelRequest>(body));
                case "users/cleargame": return ClearGame(Read<ClearGameRequest>(body));
                case "users/postearnables": return PostEarnables(Read<PostEarnablesRequest>(body));
                case "users/updatestats": return UpdateStats(Read<UpdateStatsRequest>(body));
                case "games/postmessage": return PostMessage(Read<PostMessageRequest>(body));
                default: return null;
            }
        }

        private static T Read<T>(string body)
        {
            return JsonConvert.DeserializeObject<T>(body);
        }

        private static T Code<T>(ResponseCode code) where T : ResponseBase, new()
        {
            return new T() { ResponseCode = (int)code };
        }

        /// <summary>
        /// No display name looks the account up; a name creates it. Names follow the client's own
        /// rule: 1 to 12 ASCII letters and digits.
        /// </summary>
        private ProvisionResponse Provision(ProvisionRequest request)
        {
            User user;
            if (!_usersByEmail.TryGetValue(request.EmailAddress ?? "", out user))
            {
                if (request.DisplayName == null)
                {
                    return Code<ProvisionResponse>(ResponseCode.UserDoesNotExist);
                }

                if (request.DisplayName.Length == 0 || request.DisplayName.Length > 12 || !request.DisplayName.All(char.IsAsciiLetterOrDigit))
                {
                    return Code<ProvisionResponse>(ResponseCode.InvalidDisplayName);
                }

                user = new User() { Email = request.EmailAddress, DisplayName = request.DisplayName };
                _usersByEmail.Add(user.Email, user);

                // Games this e-mail was invited to before the account existed become the user's.
                foreach (var game in _games.Values.Where(g => g.Players[1] == null && string.Equals(g.InvitedEmail, user.Email, StringComparison.OrdinalIgnoreCase)))
                {
                    game.Players[1] = user;
                }
            }

            return new ProvisionResponse() { UserId = user.Id, DisplayName = user.DisplayName };
        }

        /// <summary>
        /// The creator is player 0. The opponent is named by e-mail or public id; with neither the
        /// game stays open for games/matchme.
        /// </summary>
        private NewGameResponse CreateGame(NewGameRequest request)
        {
            User creator = FindUser(request.CreatorUserId);
            if (creator == null)
            {
                return Code<NewGameResponse>(ResponseCode.UserDoesNotExist);
            }

            var game = new Game()
            {
                MapName = request.MapName,
                RuleSetVersion = request.RuleSetVersion,
                CurrentState = request.GameState,
                InvitedEmail = request.OtherEmail,
            };
            game.Players[0] = creator;
            if (request.OtherEmail != null)
            {
                _usersByEmail.TryGetValue(request.OtherEmail, out game.Players[1]);
            }
            else if (request.OtherPublicId != Guid.Empty)
            {
                game.Players[1] = _usersByEmail.Values.FirstOrDefault(u => u.PublicId == request.OtherPublicId);
                if (game.Players[1] == null)
                {
                    return Code<NewGameResponse>(ResponseCode.BadRequest);
                }
            }

            _games.Add(game.Id, game);
            return new NewGameResponse() { Summary = Summary(game, creator) };
        }

        private FetchGameListResponse FetchGameList(FetchGameListRequest request)
        {
            User user = FindUser(request.UserId);
            if (user == null)
            {
                return Code<FetchGameListResponse>(ResponseCode.UserDoesNotExist);
            }

            return new FetchGameListResponse()
            {
                Games = _games.Values.Where(g => g.Players.Contains(user) && !g.ClearedBy.Contains(user)).Select(g => Summary(g, user)).ToList(),
            };
        }

        private FetchGameResponse FetchGame(FetchGameRequest request)
        {
            User user;
            Game game;
            ResponseCode code = Find(request.UserId, request.GameId, out user, out game);
            if (code != ResponseCode.OK)
            {
                return Code<FetchGameResponse>(code);
            }

            return new FetchGameResponse()
            {
                Summary = Summary(game, user),
                PreviousState = game.PreviousState,
                PreviousActions = game.PreviousActions,
                CurrentState = game.CurrentState,
                Messages = game.Messages,
            };
        }

        /// <summary>
        /// Joins the oldest open game of another player whose first move is in, as player 1.
        /// </summary>
        private MatchMeResponse MatchMe(MatchMeRequest request)
        {
            User user = FindUser(request.UserId);
            if (user == null)
            {
                return Code<MatchMeResponse>(ResponseCode.UserDoesNotExist);
            }

            Game game = _games.Values
                .Where(g => g.Players[1] == null && g.InvitedEmail == null && g.Players[0] != user && g.MoveNumber == 1
                            && g.Status == (int)GameStatus.InProgress && !g.ClearedBy.Contains(g.Players[0]))
                .OrderBy(g => g.LastPlayed)
                .FirstOrDefault();
            if (game == null)
            {
                return new MatchMeResponse() { Matched = false };
            }

            game.Players[1] = user;
            return new MatchMeResponse()
            {
                Matched = true,
                Summary = Summary(game, user),
                PreviousState = game.PreviousState,
                PreviousActions = game.PreviousActions,
                CurrentState = game.CurrentState,
            };
        }

        /// <summary>
        /// Stores the move played from MoveNumber and hands the turn on. A resent move (the reply
        /// was lost) is answered OK again.
        /// </summary>
        private PlayMoveResponse PlayMove(PlayMoveRequest request)
        {
            User user;
            Game game;
            ResponseCode code = Find(request.PlayerId, request.GameId, out user, out game);
            if (code != ResponseCode.OK)
            {
                return Code<PlayMoveResponse>(code);
            }

            if (request.MoveNumber == game.MoveNumber - 1 && game.CurrentState == request.FinalState)
            {
                return new PlayMoveResponse();
            }

            if (request.MoveNumber != game.MoveNumber || game.Players[game.MoveNumber % 2] != user)
            {
                return Code<PlayMoveResponse>(ResponseCode.BadRequest);
            }

            game.PreviousState = game.CurrentState;
            game.PreviousActions = request.Actions ?? new List<string>();
            game.CurrentState = request.FinalState;
            game.MoveNumber = request.MoveNumber + 1;
            game.Status = request.FinalStatus;
            game.Player1CityPoints = request.Player1CityPoints;
            game.Player2CityPoints = request.Player2CityPoints;
            game.LastPlayed = DateTime.UtcNow;

            // The other player's device is told, with the extras the app's push service reads.
            User other = game.Players[game.MoveNumber % 2];
            if (other != null && other.NotificationToken != null)
            {
                _pushes.TryAdd(other.NotificationToken, new List<Dictionary<string, string>>());
                _pushes[other.NotificationToken].Add(new Dictionary<string, string>()
                {
                    { "title", "Your turn" },
                    { "content", user.DisplayName + " has played a move" },
                    { "parameter", "?game=" + game.Id },
                });
            }

            return new PlayMoveResponse();
        }

        private RegisterNotificationChannelResponse RegisterNotificationChannel(RegisterNotificationChannelRequest request)
        {
            User user = FindUser(request.UserId);
            if (user == null)
            {
                return Code<RegisterNotificationChannelResponse>(ResponseCode.UserDoesNotExist);
            }

            user.NotificationToken = request.NotificationToken;
            return new RegisterNotificationChannelResponse();
        }

        /// <summary>
        /// Takes the game off this user's list; the other player still sees it.
        /// </summary>
        private ClearGameResponse ClearGame(ClearGameRequest request)
        {
            User user;
            Game game;
            ResponseCode code = Find(request.UserId, request.GameId, out user, out game);
            if (code == ResponseCode.OK)
            {
                game.ClearedBy.Add(user);
            }

            return Code<ClearGameResponse>(code);
        }

        /// <summary>
        /// Applies each transaction once (a retry resends the same list) and returns the totals.
        /// </summary>
        private PostEarnablesResponse PostEarnables(PostEarnablesRequest request)
        {
            User user = FindUser(request.UserId);
            if (user == null)
            {
                return Code<PostEarnablesResponse>(ResponseCode.UserDoesNotExist);
            }

            foreach (var transaction in request.Transactions ?? new List<EarnableTransaction>())
            {
                if (user.Transactions.Add(transaction.Id))
                {
                    user.Xp += transaction.Xp;
                    user.Coins += transaction.Coins;
                    user.Purchases.AddRange((transaction.Purchases ?? new List<int>()).Except(user.Purchases));
                }
            }

            return new PostEarnablesResponse() { Xp = user.Xp, Coins = user.Coins, Purchases = user.Purchases };
        }

        private UpdateStatsResponse UpdateStats(UpdateStatsRequest request)
        {
            User user = FindUser(request.UserId);
            if (user == null)
            {
                return Code<UpdateStatsResponse>(ResponseCode.UserDoesNotExist);
            }

            user.SecondsPlayed += request.ChangeInSecondsPlayed;
            user.Wins += request.ChangeInWins;
            user.Losses += request.ChangeInLosses;
            return new UpdateStatsResponse() { SecondsPlayed = user.SecondsPlayed, Wins = user.Wins, Losses = user.Losses };
        }

        private PostMessageResponse PostMessage(PostMessageRequest request)
        {
            User user;
            Game game;
            ResponseCode code = Find(request.PlayerId, request.GameId, out user, out game);
            if (code == ResponseCode.OK)
            {
                game.Messages.Add(new GameMessage() { Timestamp = DateTime.UtcNow, PlayerIndex = request.PlayerIndex, Message = request.Message });
            }

            return Code<PostMessageResponse>(code);
        }

        private User FindUser(Guid userId)
        {
            return _usersByEmail.Values.FirstOrDefault(u => u.Id == userId);
        }

        /// <summary>
        /// OK when the user exists and plays in the game.
        /// </summary>
        private ResponseCode Find(Guid userId, Guid gameId, out User user, out Game game)
        {
            user = FindUser(userId);
            _games.TryGetValue(gameId, out game);
            if (user == null)
            {
                return ResponseCode.UserDoesNotExist;
            }

            return game != null && game.Players.Contains(user) ? ResponseCode.OK : ResponseCode.BadRequest;
        }

        /// <summary>
        /// The game as the given player sees it. Before a match the opponent's name is null (an
        /// invitation to an e-mail without an account shows that e-mail).
        /// </summary>
        private static GameSummary Summary(Game game, User user)
        {
            int index = game.Players[0] == user ? 0 : 1;
            User opponent = game.Players[1 - index];
            return new GameSummary()
            {
                GameId = game.Id,
                MapName = game.MapName,
                RuleSetVerion = game.RuleSetVersion,
                PlayerIndex = index,
                OpponentName = opponent != null ? opponent.DisplayName : game.InvitedEmail,
                OpponentPublicId = opponent != null ? opponent.PublicId : Guid.Empty,
                OpponentWins = opponent != null ? opponent.Wins : 0,
                OpponentLosses = opponent != null ? opponent.Losses : 0,
                OpponentSecondsPlayed = opponent != null ? opponent.SecondsPlayed : 0,
                MoveNumber = game.MoveNumber,
                Status = game.Status,
                Player1CityPoints = game.Player1CityPoints,
                Player2CityPoints = game.Player2CityPoints,
                LastPlayed = game.LastPlayed,
            };
        }

        private class User
        {
            public Guid Id = Guid.NewGuid();
            public Guid PublicId = Guid.NewGuid();
            public string Email;
            public string DisplayName;
            public string NotificationToken;
            public int Xp;
            public int Coins;
            public List<int> Purchases = new List<int>();
            public HashSet<Guid> Transactions = new HashSet<Guid>();
            public int SecondsPlayed;
            public int Wins;
            public int Losses;
        }

        private class Game
        {
            public Guid Id = Guid.NewGuid();
            public string MapName;
            public int RuleSetVersion;
            public User[] Players = new User[2];
            public string InvitedEmail;
            public HashSet<User> ClearedBy = new HashSet<User>();
            public int MoveNumber;
            public int Status;
            public int Player1CityPoints;
            public int Player2CityPoints;
            public DateTime LastPlayed = DateTime.UtcNow;
            public string PreviousState;
            public List<string> PreviousActions = new List<string>();
            public string CurrentState;
            public List<GameMessage> Messages = new List<GameMessage>();
        }
    }
}

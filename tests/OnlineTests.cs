/*
 * Tests the online features end to end. Each test starts a game at the main menu through
 * GameDriver, can write a freshly provisioned account into its settings, and then clicks through
 * the screens. The other player's side is played directly with NetworkOperations calls. The
 * helpers chain in a fixed order: Start, then OpenGames or NewGameAgainst, then BuyAndSubmit.
 * AliceInvitesBob and BuyATankAndSubmit prepare server-side state without the UI. Outcomes are
 * checked by polling the server or the screen's controls with RunUntil, because network work
 * finishes over several frames rather than within the click that starts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Units;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Notifications;
using Tanks2WP8.Platform;
using Tanks2WP8.Stats;
using Xunit;
using EarnableTransaction = NetworkTypes.EarnableTransaction;
using GameSummary = NetworkTypes.GameSummary;
using ResponseCode = NetworkTypes.ResponseCode;

namespace Tanks2Tests
{
    /// <summary>
    /// The online jobs, from the game's screens (GameDriver) against an in-process game server
    /// stand-in. Each user is a game started over a personal folder of its own; what the other
    /// user does is sent through NetworkOperations.
    /// </summary>
    [Collection("MonoGame")]
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// Map name used both to generate initial game states and to name the map when a game is
        /// created, so the generated state and the created game agree.
        /// </summary>
        private const string Map = "BoomTownV3";
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets its own server on a
        /// free port, with NetworkOperations pointed at it until Dispose.
        /// </summary>
        private readonly LocalServer _local = new LocalServer();

        /// <summary>
        /// Runs after each test's own using block has disposed its GameDriver, so the game is gone
        /// before the server it talks to stops.
        /// </summary>
        public void Dispose()
        {
            _local.Dispose();
        }

        /// <summary>
        /// Network calls run off the game thread, as the game makes them.
        /// </summary>
        private static T Call<T>(Func<Task<T>> call)
        {
            // Blocking on Result means a failed call surfaces as an AggregateException wrapping
            // the network exception, which the out-of-turn test relies on.
            return Task.Run(call).Result;
        }

        private static Guid Account(string email, string name)
        {
            // Gives back only the account's UserId. Tests call it again with an address already
            // provisioned to obtain that user's id, with or without a display name.
            return Call(() => NetworkOperations.Provision(email, name, Guid.Empty)).UserId;
        }

        /// <summary>
        /// Starts the game at the main menu, signed in (as the sign-in leaves the settings) when an
        /// e-mail is given, with the tutorial seen.
        /// </summary>
        private static GameDriver Start(string email = null, string name = null)
        {
            // The driver gets a fresh personal folder, so settings from earlier tests do not carry
            // over.
            var driver = new GameDriver();
            // The main menu is awaited before the settings are touched, so they are changed after
            // the game has started and loaded them.
            driver.WaitForScreen<MainMenuScreen>();
            var settings = PlatformDependencies.Settings;
            if (email != null)
            {
                // The account is provisioned on the server first, and its id, e-mail and name are
                // then written straight into settings, in place of going through the sign-in
                // screens.
                settings.UserId = Account(email, name);
                settings.EmailAddress = email;
                settings.DisplayName = name;
            }

            settings.TutorialShown = true;
            // Persists the changes into the driver's personal folder.
            settings.SaveChanges();
            return driver;
        }

        private static void OpenGames(GameDriver driver)
        {
            // FindText fails the test when no visible control shows the label, so the menu must
            // have finished appearing.
            driver.Click(driver.FindText("PLAY"));
            driver.WaitForScreen<GamesScreen>();
        }

        /// <summary>
        /// Opens NEW GAME from the games list and picks the opponent.
        /// </summary>
        private static void NewGameAgainst(GameDriver driver, string opponent)
        {
            // Starts from the games list, so this works from the main menu.
            OpenGames(driver);
            driver.Click(driver.FindText("NEW GAME"));
            driver.WaitForScreen<NewGameScreen>();
            // Each click is followed by 30 frames so the controls it brings up become visible;
            // FindText skips hidden ones.
            driver.Click(driver.FindText("AI - NORMAL"));
            driver.Step(30);
            driver.Click(driver.FindText(opponent));
            driver.Step(30);
        }

        /// <summary>
        /// Alice's game against Bob by e-mail, with her first turn (a tank bought) played.
        /// </summary>
        private static Guid AliceInvitesBob(Guid alice)
        {
            // Bob is provisioned before the game is created, so the invitation's address belongs
            // to a known user. His id is fetched again by callers through Account when needed.
            Account("bob@example.com", "Bob");
            // The game is created directly on the server with a newly generated state. No screen
            // is involved, so the driver's UI only sees it when the games list fetches it.
            var gameId = Call(() => NetworkOperations.CreateGame(alice, new Contact { Email = "bob@example.com" }, Map, GameGenerator.GenerateGame(Map))).GameId;
            BuyATankAndSubmit(alice, gameId);
            return gameId;
        }

        /// <summary>
        /// The player whose turn it is buys a tank on their start position and submits the turn.
        /// </summary>
        private static void BuyATankAndSubmit(Guid player, Guid gameId)
        {
            // Works from the server's current state, so whichever player's turn it is gets the
            // tank on their own start position.
            var turn = new TurnBuilder(Call(() => NetworkOperations.FetchGame(player, gameId)).CurrentState);
            turn.PlayAction(new BuyAction { Position = turn.Game.Map.StartPositions[turn.CurrentPlayer], UnitType = UnitType.Tank });
            // ToList copies this turn's actions before the turn is advanced, so the list sent is
            // fixed whatever AdvanceToNextTurn does to ActionsPlayed.
            var actions = turn.Game.ActionsPlayed.ToList();
            turn.AdvanceToNextTurn();
            // PlayMove is awaited inside a lambda returning 0 so that it fits Call, which needs a
            // result.
            Call(async () => { await NetworkOperations.PlayMove(player, gameId, actions, turn.Game); return 0; });
        }

        /// <summary>
        /// As in a new process: the notification manager a game started earlier in this one made
        /// listens to that game's push provider.
        /// </summary>
        private static void NewNotificationManager()
        {
            // GetField returns null if the private field is renamed, and SetValue then throws.
            // Nulling it leaves the next Instance access to build a new manager.
            typeof(NotificationManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static TurnBuilder Turn(GameDriver driver)
        {
            // Null whenever the top screen is not a play screen, so RunUntil predicates can poll
            // it safely. Single fails if the screen holds more than one HUD.
            return driver.TopScreen is PlayGameScreen ? driver.Controls().OfType<HudControl>().Single().TurnBuilder : null;
        }

        /// <summary>
        /// Buys a unit on the player's barracks and submits the turn (confirming it).
        /// </summary>
        private static void BuyAndSubmit(GameDriver driver)
        {
            // Waits both for the HUD's TurnBuilder and for a barracks that is a valid buy target,
            // since the turn may still be replaying when the play screen first shows.
            driver.RunUntil(() => Turn(driver) != null && driver.Controls().OfType<BarracksControl>().Any(b => Turn(driver).IsBuyTarget(b.Position)));
            var turn = Turn(driver);
            driver.Click(driver.Find<BarracksControl>(b => turn.IsBuyTarget(b.Position)));
            driver.Step(60);
            driver.Click(driver.Find<BuyUnitControl>().Button);
            driver.Step(60);
            driver.Click(driver.Find<HudControl>().PlayButton);
            driver.Step(30);
            // The confirming PLAY button is taken as the last StyledButton with that text in
            // depth-first order.
            driver.Click(driver.Controls().OfType<StyledButton>().Last(b => b.Text == "PLAY"));
        }

        private static GameSummary OnlyGame(Guid user)
        {
            // Single fails the assertion if the user has no game or more than one, so tests using
            // it assume exactly one game per user.
            return Call(() => NetworkOperations.FetchGames(user)).Single();
        }

        [Fact]
        public void SignInWithAnUnknownEmailCreatesTheAccountWithADisplayName()
        {
            using (var driver = Start())
            {
                // The settings button has no text, so it is matched by its ToString output.
                driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: SettingsButton"));
                driver.WaitForScreen<SettingsScreen>();
                driver.Click(driver.FindText("SIGN IN"));
                driver.Step(30);
                // The text is set directly on the visible text box in place of typing it; the
                // mixed case checks how the address is stored.
                driver.Find<TextBox>(b => b.IsVisible).Text = "Alice@Example.com";
                // The last SIGN IN is the popup's button, not the settings entry clicked earlier.
                driver.Click(driver.Controls().OfType<StyledButton>().Last(b => b.Text == "SIGN IN"));

                // The server knows no such user: the display-name step follows.
                driver.RunUntil(() => driver.Controls().OfType<LogInDisplayNamePopup>().Any());
                driver.Step(30);
                driver.Find<TextBox>(b => b.IsVisible).Text = "Alice";
                driver.Click(driver.FindText("SAVE"));
                // The user id is set only once the account exists, so this waits for the save to
                // go through.
                driver.RunUntil(() => PlatformDependencies.Settings.UserId != null);
                driver.Step(30);

                // Provisioning the lowercase address gives the id of the account the sign-in made,
                // so equality shows the mixed-case entry reached the same account.
                Assert.Equal(Account("alice@example.com", null), PlatformDependencies.Settings.UserId);
                Assert.Equal("Alice", PlatformDependencies.Settings.DisplayName);
                // The settings screen shows the address in capitals.
                Assert.True(driver.FindText("ALICE@EXAMPLE.COM").IsVisible);
            }
        }

        [Fact]
        public void ANewGameAgainstAFriendByEmailIsCreatedAndItsFirstTurnSubmitted()
        {
            using (var driver = Start("alice@example.com", "Alice"))
            {
                // Bob must exist before his address is added, since the game is created against
                // that contact.
                var bob = Account("bob@example.com", "Bob");
                NewGameAgainst(driver, "FRIEND");
                driver.Click(driver.FindText("FROM EMAIL"));
                driver.Step(30);
                driver.Find<TextBox>(b => b.IsVisible).Text = "bob@example.com";
                driver.Click(driver.FindText("ADD"));
                driver.Step(30);
                driver.Click(driver.FindText("CREATE GAME"));
                driver.WaitForScreen<PlayGameScreen>();
                BuyAndSubmit(driver);

                // Submission finishes after the click, so the server is polled until Bob's game
                // shows the first move played.
                driver.RunUntil(() => OnlyGame(bob).MoveNumber == 1);
                var game = OnlyGame(bob);
                Assert.Equal("Alice", game.OpponentName);
                // Alice created the game and is player 0, so Bob, the invited one, is player 1.
                Assert.Equal(1, game.PlayerIndex);
            }
        }

        [Fact]
        public void MatchMeJoinsAnOpenGameOfAnotherPlayer()
        {
            using (var driver = Start("bob@example.com", "Bob"))
            {
                // Alice found no match, so her game is open; her first turn is in.
                var alice = Account("alice@example.com", "Alice");
                // With no open game to join, MatchMe gives null. This is the state in which
                // Alice's created game stays open.
                Assert.Null(Call(() => NetworkOperations.MatchMe(alice)));
                // A null contact creates a game with no opponent yet, as the next assertion
                // confirms.
                var open = Call(() => NetworkOperations.CreateGame(alice, null, Map, GameGenerator.GenerateGame(Map)));
                Assert.Null(open.OpponentName);
                var state = GameGenerator.GenerateGame(Map);
                // A fresh state is advanced without resigning, so Alice's first move is submitted
                // with no actions and the game waits on the second player.
                state.AdvanceToNextTurn(false);
                Call(async () => { await NetworkOperations.PlayMove(alice, open.GameId, new List<GameAction>(), state); return 0; });

                NewGameAgainst(driver, "MATCH ME");
                driver.Click(driver.FindText("CREATE GAME"));
                driver.WaitForScreen<PlayGameScreen>();

                // After joining, the signed-in user's only game names Alice as the opponent.
                Assert.Equal("Alice", OnlyGame(PlatformDependencies.Settings.UserId.Value).OpponentName);
                // Bob joins the open game as player 1, whose turn it now is.
                Assert.Equal(1, Turn(driver).CurrentPlayer);
            }
        }

        [Fact]
        public void TheInvitedFriendJoinsFromTheGamesListAndSeesTheTurnReplayed()
        {
            using (var driver = Start("bob@example.com", "Bob"))
            {
                AliceInvitesBob(Account("alice@example.com", "Alice"));
                OpenGames(driver);
                // The list fills only after the online games are fetched, so items are waited for.
                driver.RunUntil(() => driver.Controls().OfType<GameListItemControl>().Any());
                Assert.True(driver.FindText("ALICE").IsVisible);
                driver.Click(driver.Find<GameListItemControl>());
                driver.WaitForScreen<JoinGameScreen>();
                // The last JOIN GAME text in depth-first order is the one clicked.
                driver.Click(driver.Controls().OfType<TextBlock>().Last(t => t.Text == "JOIN GAME"));

                // The play starts from the state before Alice's turn and plays it out.
                driver.RunUntil(() => Turn(driver) != null);
                // Replay starts at move 0 and advances by itself, so the next wait sees it reach
                // move 1.
                Assert.Equal(0, Turn(driver).Game.MoveNumber);
                driver.RunUntil(() => Turn(driver).Game.MoveNumber == 1);
                // Owner 0 is Alice, whose bought tank the replay must show.
                Assert.Contains(Turn(driver).Game.Units, u => u.Owner == 0 && u.Type == UnitType.Tank);
                BuyAndSubmit(driver);
                // Bob's submitted turn makes it move 2 on the server.
                driver.RunUntil(() => OnlyGame(PlatformDependencies.Settings.UserId.Value).MoveNumber == 2);
            }
        }

        [Fact]
        public void DecliningAnInvitationResignsTheGame()
        {
            using (var driver = Start("alice@example.com", "Alice"))
            {
                var alice = PlatformDependencies.Settings.UserId.Value;
                AliceInvitesBob(alice);
                // The same game switches its user to Bob without signing in again, so the list is
                // fetched as Bob while Alice's id stays available for the check.
                PlatformDependencies.Settings.UserId = Account("bob@example.com", "Bob");

                OpenGames(driver);
                driver.RunUntil(() => driver.Controls().OfType<GameListItemControl>().Any());
                driver.Click(driver.Find<GameListItemControl>());
                driver.WaitForScreen<JoinGameScreen>();
                driver.Click(driver.FindText("DECLINE GAME"));
                driver.WaitForScreen<GamesScreen>();

                // Status is an int on the summary, hence the cast. Bob is the second player, so
                // his decline is recorded as Player2Resigned.
                Assert.Equal((int)GameStatus.Player2Resigned, OnlyGame(alice).Status);
            }
        }

        [Fact]
        public void ChatMessagesReachTheOtherPlayer()
        {
            using (var driver = Start("alice@example.com", "Alice"))
            {
                var gameId = AliceInvitesBob(PlatformDependencies.Settings.UserId.Value);
                var bob = Account("bob@example.com", "Bob");
                // Posted directly to the server before Alice opens the game, so her chat must load
                // it on opening.
                Call(() => NetworkOperations.PostMessage(bob, gameId, 1, "hello alice"));

                OpenGames(driver);
                driver.RunUntil(() => driver.Controls().OfType<GameListItemControl>().Any());
                driver.Click(driver.Find<GameListItemControl>());
                driver.WaitForScreen<PlayGameScreen>();
                driver.Click(driver.Controls().OfType<StyledButton>().Last(b => b.Text.StartsWith("CHAT")));
                driver.RunUntil(() => driver.Controls().OfType<TextBlock>().Any(t => t.Text == "hello alice"));
                driver.Step(60);
                // Bob writes again before Alice sends; her chat keeps the server's order.
                Call(() => NetworkOperations.PostMessage(bob, gameId, 1, "still there?"));
                driver.Find<TextBox>(b => b.IsVisible).Text = "hi bob";
                driver.Click(driver.Controls().OfType<TextBlock>().Last(t => t.Text == "SEND"));

                var chat = driver.Find<MessagingPopup>();
                // Two messages from Bob plus Alice's own make 3.
                driver.RunUntil(() => chat.Messages.Count == 3);
                var expected = new[] { "hello alice", "still there?", "hi bob" };
                Assert.Equal(expected, chat.Messages.Select(m => m.Message));
                // The server's copy, read as Bob, must hold the same three messages in the same
                // order.
                Assert.Equal(expected, Call(() => NetworkOperations.FetchGame(bob, gameId)).Messages.Select(m => m.Message));
            }
        }

        [Fact]
        public void AFinishedGameIsClearedFromTheGamesList()
        {
            using (var driver = Start("alice@example.com", "Alice"))
            {
                var alice = PlatformDependencies.Settings.UserId.Value;
                // Switched off before the game is opened, so the end-of-game flow runs with review
                // prompting disabled.
                PlatformDependencies.Settings.ShouldPromptForReview = false;
                var gameId = AliceInvitesBob(alice);
                // Bob resigns his turn.
                var bob = Account("bob@example.com", "Bob");
                var turn = new TurnBuilder(Call(() => NetworkOperations.FetchGame(bob, gameId)).CurrentState);
                // Passing true resigns, unlike the false used where a turn is only ended.
                turn.AdvanceToNextTurn(true);
                Call(async () => { await NetworkOperations.PlayMove(bob, gameId, new List<GameAction>(), turn.Game); return 0; });

                OpenGames(driver);
                driver.RunUntil(() => driver.Controls().OfType<GameListItemControl>().Any());
                driver.Click(driver.Find<GameListItemControl>());
                driver.WaitForScreen<PlayGameScreen>();
                // Clicks CONTINUE, 60 frames apart, until no end-of-game control remains, however
                // many steps the end of the game shows.
                while (driver.Controls().OfType<EndOfGameControl>().Any())
                {
                    driver.Click(driver.Controls().OfType<StyledButton>().Last(b => b.Text == "CONTINUE"));
                    driver.Step(60);
                }

                driver.WaitForScreen<GamesScreen>();
                // The server no longer lists the finished game for Alice, and the loop after it
                // waits for the screen's list to empty too.
                Assert.Empty(Call(() => NetworkOperations.FetchGames(alice)));
                driver.RunUntil(() => !driver.Controls().OfType<GameListItemControl>().Any());
            }
        }

        [Fact]
        public void TurningNotificationsOnRegistersThePushTokenWithTheServer()
        {
            // Done before the driver starts, so the game started in this test makes the manager
            // used.
            NewNotificationManager();
            using (var driver = Start("alice@example.com", "Alice"))
            {
                driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: SettingsButton"));
                driver.WaitForScreen<SettingsScreen>();
                // The third toggle is the notifications'.
                driver.Click(driver.Controls().OfType<ToggleControl>().ElementAt(2).Children.First());

                // The server records the token per e-mail address. Polling it shows the
                // registration was sent, not only that the setting changed.
                driver.RunUntil(() => _local.Server.NotificationToken("alice@example.com") != null);
                Assert.True(PlatformDependencies.Settings.NotificationsAreEnabled);
            }
        }

        [Fact]
        public void AMovePushedByTheServerReloadsTheOpenGameWithIt()
        {
            NewNotificationManager();
            using (var driver = Start("alice@example.com", "Alice"))
            {
                var gameId = AliceInvitesBob(PlatformDependencies.Settings.UserId.Value);
                OpenGames(driver);
                driver.RunUntil(() => driver.Controls().OfType<GameListItemControl>().Any());
                driver.Click(driver.Find<GameListItemControl>());
                var open = driver.WaitForScreen<PlayGameScreen>();
                // Switched on (as Settings does) once the game is open: with notifications on, the
                // games list does not fetch the online games when it opens.
                PlatformDependencies.Settings.NotificationsAreEnabled = true;
                // Tells the manager about the change, as toggling it in Settings would.
                NotificationManager.Instance.SettingsChanged();
                driver.RunUntil(() => _local.Server.NotificationToken("alice@example.com") != null);

                // Provisioning an existing address with no name gives Bob's id. His tank purchase
                // is what the server then pushes.
                BuyATankAndSubmit(Account("bob@example.com", null), gameId);
                // The wait ends only on a newly opened play screen at move 2, so a reload is
                // needed. The console output written meanwhile is kept for the next check.
                var console = GameDriver.CaptureErrors(() => driver.RunUntil(() => driver.TopScreen != open && Turn(driver) != null && Turn(driver).Game.MoveNumber == 2));
                Assert.Contains(Turn(driver).Game.Units, u => u.Owner == 1 && u.Type == UnitType.Tank);
                // The game reports the received notification on the console's error stream with
                // this text.
                Assert.Contains("Notification Your turn: Bob has played a move", console);
            }
        }

        [Fact]
        public void EarnablesAndStatsAreSyncedAndTheServersTotalsShown()
        {
            using (var driver = Start("alice@example.com", "Alice"))
            {
                // Earned on another device.
                var alice = PlatformDependencies.Settings.UserId.Value;
                // 300 XP and 40 coins are booked on the server as if earned elsewhere.
                Call(() => NetworkOperations.PostEarnables(alice, new List<EarnableTransaction> { new EarnableTransaction { Id = Guid.NewGuid(), Xp = 300, Coins = 40, Purchases = new List<int>() } }));
                Call(() => NetworkOperations.UpdateStats(alice, new StatsRecord { Wins = 2, Losses = 1 }));

                // A game won here, as the end of a game records it.
                EarnableManager.Instance.RecordTransaction(Guid.NewGuid(), "Game won", 25, 10);
                // The local game win adds to the server's 2 wins.
                StatsManager.Instance.RecordGameResult(true);

                // Reads the menu background screen's controls, not the top screen's, since the
                // header with XP and coins belongs to it.
                var header = driver.Controls(driver.Game.Components.OfType<ScreenManager>().Single().GetScreens().OfType<MenuBackgroundScreen>().Single());
                // Synced totals: 300 + 25 = 325 XP and 40 + 10 = 50 coins. Both must appear,
                // showing the local and remote records were merged.
                driver.RunUntil(() => header.OfType<TextBlock>().Any(t => t.Text == "325") && header.OfType<TextBlock>().Any(t => t.Text == "50"));
                // 2 remote wins plus the 1 local win make 3.
                driver.RunUntil(() => StatsManager.Instance.Wins == 3);
                driver.Click(driver.FindText("PERKS"));
                driver.WaitForScreen<BarracksScreen>();
                driver.Step(120);
                // Wins, losses, time played.
                Assert.Equal(new[] { "3", "1" }, driver.Controls().OfType<StyledTextBlock>().Take(2).Select(t => t.BodyText));
            }
        }

        [Fact]
        public void TheMenusTickTheServersNews()
        {
            using (var driver = Start())
            {
                var background = driver.Game.Components.OfType<ScreenManager>().Single().GetScreens().OfType<MenuBackgroundScreen>().Single();
                // The background screen's ticker shows the news text from the local server.
                driver.RunUntil(() => driver.Controls(background).OfType<TextBlock>().Any(t => t.Text.Contains("Welcome to the local game server")));
            }
        }

        [Fact]
        public void AMovePlayedOutOfTurnIsRefused()
        {
            using (var driver = Start("alice@example.com", "Alice"))
            {
                var alice = PlatformDependencies.Settings.UserId.Value;
                var gameId = AliceInvitesBob(alice);
                var state = Call(() => NetworkOperations.FetchGame(alice, gameId)).CurrentState;
                // The state is advanced as if Bob had played, and it is still Bob's turn on the
                // server when Alice submits it.
                state.AdvanceToNextTurn(false);

                // Call's Result wraps the refusal in an AggregateException.
                var refused = Assert.Throws<AggregateException>(() => Call(async () => { await NetworkOperations.PlayMove(alice, gameId, new List<GameAction>(), state); return 0; }));
                // The inner exception carries the server's BadRequest code.
                Assert.Equal(ResponseCode.BadRequest, Assert.IsType<Tanks2NetworkException>(refused.InnerException).ResponseCode);
            }
        }
    }
}

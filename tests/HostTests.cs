/*
 * Drives the whole app through GameDriver from boot to play and checks the results in its files,
 * settings, game store and screen stack. A restart is simulated by reading the first driver's Home
 * and handing it to a second GameDriver, so the second run starts on the files the first one left.
 * Each run is disposed before the next one starts. The game is stepped on the test's thread, so
 * asynchronous work is reached through Result or Wait inside RunUntil loops rather than awaited.
 */
using System;
using System.Linq;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using Tanks2WP8.Tutorial;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// The jobs of the start, through Activity1 as Program launches it (GameDriver). The game is
    /// stepped on the test's thread, which holds its GL context, so tasks are waited, not awaited.
    /// </summary>
#pragma warning disable xUnit1031
    [Collection("MonoGame")]
    public class HostTests
    {
        [Fact]
        public void BootScreenLoadsTheContentAndTheMainMenuOpens()
        {
            // Failures are reported (AndroidLogger, BugSense) on the console's error stream. (Sound
            // is not checked: once one game of the test run is disposed, MonoGame has no audio.)
            var errors = GameDriver.CaptureErrors(() =>
            {
                using (var driver = new GameDriver())
                {
                    driver.WaitForScreen<MainMenuScreen>();
                    Assert.True(driver.FindText("PLAY").IsVisible);
                }
            });

            // CaptureErrors returns the captured error text; it is also passed as the message, so
            // a failing run prints the whole log.
            Assert.True(!errors.Contains("ContentLoadException"), errors);
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            string home;
            using (var driver = new GameDriver())
            {
                // The Home of the first run is kept for the second driver.
                home = driver.Home;
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: SettingsButton"));
                driver.WaitForScreen<SettingsScreen>();
                // The first toggle is the music's.
                driver.Click(driver.Find<ToggleControl>().Children.Last());
            }

            using (var driver = new GameDriver(home))
            {
                driver.WaitForScreen<MainMenuScreen>();
                // This is checked only in the second run, so it passes only if that run's settings
                // carry the OFF chosen before the restart.
                Assert.False(PlatformDependencies.Settings.PlayMusic);
            }
        }

        [Fact]
        public void AGameAgainstTheComputerIsSavedListedAfterARestartWithItsPartialTurn()
        {
            string home;
            using (var driver = new GameDriver())
            {
                home = driver.Home;
                driver.WaitForScreen<MainMenuScreen>();
                // The first PLAY offers the tutorial.
                driver.Click(driver.FindText("PLAY"));
                driver.WaitForScreen<TutorialScreen>();
                driver.Click(driver.FindText("SKIP"));
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.FindText("PLAY"));
                driver.WaitForScreen<GamesScreen>();
                driver.Click(driver.FindText("NEW GAME"));
                driver.WaitForScreen<NewGameScreen>();
                driver.Click(driver.FindText("CREATE GAME"));
                driver.WaitForScreen<PlayGameScreen>();

                // On the player's turn (the computer may move first), buy the first unit of the
                // barracks on a barracks of the player's.
                int player = PlatformDependencies.GameStore.LocalGames().Single().PlayerIndex;
                // Declared outside the loop so the wait for the partial actions can read the
                // game's move number.
                TurnBuilder turn = null;
                driver.RunUntil(() =>
                {
                    turn = driver.Find<HudControl>().TurnBuilder;
                    // A barracks qualifies only while it is the player's turn and its cell is a
                    // buy target; until then none is found and the loop keeps stepping.
                    var barracks = driver.Controls().OfType<BarracksControl>().FirstOrDefault(b => turn.CurrentPlayer == player && turn.IsBuyTarget(b.Position));
                    if (barracks != null)
                    {
                        driver.Click(barracks);
                    }

                    // The loop ends once a click has opened the buy-unit control.
                    return driver.Controls().OfType<BuyUnitControl>().Any();
                });
                // Sixty more frames are run before the button is tapped.
                driver.Step(60);
                driver.Click(driver.Find<BuyUnitControl>().Button);
                var gameId = PlatformDependencies.GameStore.LocalGames().Single().GameId;
                // The first run ends only once the store returns partial actions for the current
                // move, so the buy is stored before the driver is disposed.
                driver.RunUntil(() => PlatformDependencies.GameStore.FetchPartialActions(gameId, turn.Game.MoveNumber).Result != null);
            }

            using (var driver = new GameDriver(home))
            {
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.FindText("PLAY"));
                driver.WaitForScreen<GamesScreen>();
                driver.Click(driver.Find<GameListItemControl>());
                driver.WaitForScreen<PlayGameScreen>();
                var restored = driver.Find<HudControl>().TurnBuilder;
                // The restored turn's actions appear over frames, so the test waits for at least
                // one and then expects exactly the buy.
                driver.RunUntil(() => restored.Game.ActionsPlayed.Count > 0);
                Assert.IsType<Tanks2Engine.Actions.BuyAction>(restored.Game.ActionsPlayed.Single());
            }
        }

        [Fact]
        public void LaunchParameterOfAGameOpensItsLoadScreenForASignedInUser()
        {
            // The server spans both runs, so the second launch can reach the game created in the
            // first.
            using (new LocalServer())
            {
                string home;
                Guid gameId;
                using (var driver = new GameDriver())
                {
                    home = driver.Home;
                    driver.WaitForScreen<MainMenuScreen>();
                    // Signed in as sign-in leaves it; the game is one the user started with a friend.
                    var settings = PlatformDependencies.Settings;
                    var user = NetworkOperations.Provision("bob@example.com", "Bob", settings.DeviceId).Result;
                    // The second account is provisioned with a fresh device id, apart from the
                    // signed-in device.
                    NetworkOperations.Provision("alice@example.com", "Alice", Guid.NewGuid()).Wait();
                    settings.UserId = user.UserId;
                    settings.EmailAddress = "bob@example.com";
                    settings.DisplayName = user.DisplayName;
                    // Saving the identity lets the second launch start signed in.
                    settings.SaveChanges();
                    gameId = NetworkOperations.CreateGame(user.UserId, new Contact { Email = "alice@example.com" }, "BoomTownV3", GameGenerator.GenerateGame("BoomTownV3")).Result.GameId;
                }

                // The launch parameter names the game as game= followed by its id.
                using (var driver = new GameDriver(home, "game=" + gameId))
                {
                    driver.RunUntil(() => driver.TopScreen is LoadGameScreen);
                    // The games list is expected beneath the load screen in the manager's stack.
                    Assert.Contains(driver.Game.Components.OfType<MelneLor.GameStateManagement.ScreenManager>().Single().GetScreens(), s => s is GamesScreen);
                    driver.WaitForScreen<PlayGameScreen>();
                    Assert.Equal("BoomTownV3", driver.Find<HudControl>().TurnBuilder.Game.Map.CanonicalName);
                }
            }
        }

    }
}

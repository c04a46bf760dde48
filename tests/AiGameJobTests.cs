using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelneLor.Controls;
using Tanks2Engine.AI;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2WP8.AI;
using Tanks2WP8.Constants;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using Tanks2WP8.Stats;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// Jobs 3 and 4: a game against the computer from the new-game screen to its end, and the games
    /// list with local and online games (the server stand-in in process).
    /// </summary>
#pragma warning disable xUnit1031
    [Collection("MonoGame")]
    public class AiGameJobTests
    {
        [Fact]
        public void AGameAgainstTheComputerIsPlayedToAWinThatPaysXpAndCoins()
        {
            // A player past the tutorial with 65 coins, set up in the earnables cache of the settings.
            var home = GameDriver.NewHome();
            WriteSettings(home, "{\"TutorialShown\":true,\"CachedCoins\":65}");
            using (var driver = new GameDriver(home))
            {
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.FindText("PLAY"));
                driver.WaitForScreen<GamesScreen>();
                driver.Click(driver.FindText("NEW GAME"));
                driver.WaitForScreen<NewGameScreen>();
                Choose(driver, "AI - NORMAL", "AI - HARD");
                Choose(driver, "BOOM TOWN", "COARSE");
                driver.Click(driver.FindText("CREATE GAME"));
                driver.WaitForScreen<PlayGameScreen>();

                var store = PlatformDependencies.GameStore;
                var gameId = store.LocalGames().Single().GameId;
                var round = store.FetchGame(gameId).Result;
                int p = round.PlayerIndex, a = 1 - p;
                var mine = round.CurrentState.PlayerStats[p];
                Assert.Equal(AiSkillLevel.Hard, round.AiSkillLevel);
                Assert.Equal("CoarseV2", round.CurrentState.Map.CanonicalName);
                Assert.Equal((UnitType.Mech, ActivePerk.Heal, PassivePerk.Berserk, Skin.Default), (mine.HeroUnit, mine.ActivePerk, mine.PassivePerk, mine.Skin));

                driver.Click(driver.FindText("BACK"));
                driver.WaitForScreen<GamesScreen>();

                // Late in the game, the player's turn: 17 city points and a city held, a tank by a
                // weak enemy scout, a scout by a free city; the computer has only the money for a
                // scout. Coarse is the same turned half round, so player 1 gets the mirror image.
                Func<int, int, MapPosition> at = (x, y) => p == 0 ? new MapPosition(x, y) : new MapPosition(9 - x, 14 - y);
                var state = round.CurrentState;
                state.MoveNumber = 10 + p;
                state.Units.RemoveAll(u => u.Owner >= 0);
                var tank = new Unit(UnitType.Tank, p) { Position = at(0, 6), Hp = 6 };
                var scout = new Unit(UnitType.Scout, p) { Position = at(7, 1) };
                state.Units.AddRange(new[] { tank, scout, new Unit(UnitType.Scout, a) { Position = at(0, 8), Hp = 1 } });
                state.CapturedPositions[p].Add(at(4, 4));
                mine.CityPoints = 17;
                mine.Money = 100;
                state.PlayerStats[a].Money = 75;
                round.PreviousState = null;
                round.PreviousActions = null;
                store.SaveGame(gameId, round).Wait();

                driver.Click(driver.Find<GameListItemControl>());
                driver.WaitForScreen<PlayGameScreen>();
                var hud = driver.Find<HudControl>();
                Func<PlayerStats> stats = () => hud.TurnBuilder.Game.PlayerStats[p];

                // Every unit seen on the map (by owner) and every place the player held, watched
                // through the turns that follow, to check the summary against what happened.
                var units = new Dictionary<Guid, int>();
                var held = new HashSet<MapPosition>();
                var heldAtStart = state.CapturedPositions[p].ToList();
                Func<bool> watch = () =>
                {
                    foreach (var unit in hud.TurnBuilder.Game.Units.Where(u => u.Owner >= 0))
                        units[unit.Id] = unit.Owner;
                    held.UnionWith(hud.TurnBuilder.Game.CapturedPositions[p]);
                    return true;
                };
                watch();

                // Buy a scout, then take the turn back (10 coins).
                driver.Click(driver.Find<BarracksControl>(b => b.Position == state.Map.StartPositions[p]));
                driver.Step(20);
                driver.Click(driver.Find<BuyUnitControl>().Button);
                driver.RunUntil(() => stats().Money == 100 - UnitInfo.GetUnitInfo(UnitType.Scout).Cost && hud.CanSubmitTurn);
                BuyOption(driver, "REDO TURN");
                driver.RunUntil(() => stats().Money == 100 && hud.TurnBuilder.Game.ActionsPlayed.Count == 0);
                Assert.Equal(55, EarnableManager.Instance.Coins);

                // The tank attacks the scout, the scout takes the city.
                Move(driver, at(0, 6), at(0, 7));
                driver.RunUntil(() => hud.CanSubmitTurn && !hud.TurnBuilder.Game.Units.Any(u => u.Owner == a));
                Move(driver, at(7, 1), at(8, 1));
                driver.RunUntil(() => hud.CanSubmitTurn && hud.TurnBuilder.Game.CapturedPositions[p].Contains(at(8, 1)));

                // Boost the power (50 coins) and heal the tank with the perk.
                BuyOption(driver, "BOOST POWER");
                driver.RunUntil(() => hud.CanSubmitTurn && stats().Power == ActivePerkInfo.GetCost(ActivePerk.Heal));
                Assert.Equal(5, EarnableManager.Instance.Coins);
                driver.Click(driver.Find<ActivePerkControl>());
                driver.RunUntil(() => hud.CanSubmitTurn && hud.TurnBuilder.GetUnitById(tank.Id).Hp == 10);

                // The computer plays its turn, then the player's next turn is played for him (5 coins).
                driver.Click(driver.FindText("SUBMIT TURN"));
                driver.RunUntil(() => watch() && hud.TurnBuilder.Game.MoveNumber == 12 + p && hud.CanSubmitTurn, 6000);
                Assert.Equal(19, stats().CityPoints);
                BuyOption(driver, "AUTOPLAY");
                Assert.Equal(0, EarnableManager.Instance.Coins);

                // The win, its summary stages and the review prompt, back to the games list.
                List<string> score = null;
                GameData final = null;
                var xpRows = new HashSet<string>();
                driver.RunUntil(() =>
                {
                    var summary = driver.Controls().OfType<EndOfGameControl>().FirstOrDefault();
                    if (summary == null)
                    {
                        watch();
                    }
                    else
                    {
                        // The score stage: opponent, map, rounds, kills, deaths, points; then the XP rows.
                        var row = Control.GetChildrenRecursively(summary).OfType<StyledTextBlock>().Select(b => b.BodyText).ToList();
                        if (score == null && row.Count == 6)
                        {
                            (score, final) = (row, hud.TurnBuilder.Game);
                        }

                        xpRows.UnionWith(Texts(summary));
                    }

                    var next = driver.Controls().FirstOrDefault(c => c.IsVisible && c.IsEnabled && ((c as ThreeGrid)?.Text == "CONTINUE" || (c as ThreeGrid)?.Text == "PLAY"));
                    var dialog = driver.Controls().OfType<DialogPopup>().FirstOrDefault(d => Texts(d).Contains("RATE GAME"));
                    if (dialog != null)
                    {
                        driver.Click(dialog.Children.OfType<SpriteControl>().Single(c => c.IsButton));
                    }
                    else if (next != null)
                    {
                        driver.Click(next);
                        driver.Step(30);
                    }

                    return driver.TopScreen is GamesScreen;
                }, 8000);
                Assert.True(EarnableManager.Instance.Coins > 0 && EarnableManager.Instance.Xp > 0);
                Func<int, string> destroyed = owner => units.Count(u => u.Value == owner && !final.Units.Any(alive => alive.Id == u.Key)).ToString();
                Assert.Equal(new[] { destroyed(a), destroyed(p) }, score.Skip(3).Take(2));
                Assert.Subset(xpRows, new HashSet<string> { "GAME VICTORY", "UNITS KILLED", "CITIES CAPTURED" });
                Assert.Equal(held.Except(heldAtStart).Any(c => final.Map[c] == TerrainType.Barracks), xpRows.Contains("BARRACKS CAPTURED"));
                Assert.Equal(1, StatsManager.Instance.Wins);
                driver.Step(60);
                Assert.Empty(store.LocalGames());
                Assert.Empty(driver.Controls().OfType<GameListItemControl>());
            }
        }

        [Fact]
        public void TheGamesListShowsLocalAndOnlineGamesByWhoseTurnAndOpensOne()
        {
            using (new LocalServer())
            {
                var home = GameDriver.NewHome();
                WriteSettings(home, "{\"TutorialShown\":true}");
                using (var driver = new GameDriver(home))
                {
                    driver.WaitForScreen<MainMenuScreen>();

                    // Bob signed in; Alice waits for his move, he waits for Carol's.
                    var settings = PlatformDependencies.Settings;
                    var bob = NetworkOperations.Provision("bob@example.com", "Bob", settings.DeviceId).Result;
                    var carol = NetworkOperations.Provision("carol@example.com", "Carol", Guid.NewGuid()).Result;
                    NetworkOperations.Provision("alice@example.com", "Alice", Guid.NewGuid()).Wait();
                    settings.UserId = bob.UserId;
                    settings.SaveChanges();
                    NetworkOperations.CreateGame(bob.UserId, new Contact { Email = "alice@example.com" }, "BoomTownV3", GameGenerator.GenerateGame("BoomTownV3")).Wait();
                    NetworkOperations.CreateGame(carol.UserId, new Contact { Email = "bob@example.com" }, "OasisV2", GameGenerator.GenerateGame("OasisV2")).Wait();
                    // And a game against the computer on this device, his turn.
                    PlatformDependencies.GameStore.SaveGame(Guid.NewGuid(), new RoundState
                    {
                        CurrentState = GameGenerator.GenerateGame("CoarseV2"),
                        IsAiOpponent = true,
                        OpponentName = UIConstants.AiUserName,
                        LastPlayed = DateTime.UtcNow
                    }).Wait();

                    driver.Click(driver.FindText("PLAY"));
                    driver.WaitForScreen<GamesScreen>();
                    driver.RunUntil(() => driver.Controls().OfType<GameListItemControl>().Count() == 3);
                    var theirTurn = driver.FindText("THEIR TURN").RelativePositionInVixels.Y;
                    Func<string, GameListItemControl> item = name => driver.Controls().OfType<GameListItemControl>().Single(i => Texts(i).Contains(name));
                    Assert.True(item(UIConstants.AiUserName.ToUpper()).RelativePositionInVixels.Y < theirTurn);
                    Assert.True(item("ALICE").RelativePositionInVixels.Y < theirTurn);
                    Assert.True(item("CAROL").RelativePositionInVixels.Y > theirTurn);

                    // The online game opens through its load screen, ready for Bob's move.
                    driver.Click(item("ALICE"));
                    driver.RunUntil(() => driver.TopScreen is LoadGameScreen);
                    driver.WaitForScreen<PlayGameScreen>();
                    var hud = driver.Find<HudControl>();
                    driver.RunUntil(() => hud.CanSubmitTurn);
                    Assert.Equal("BoomTownV3", hud.TurnBuilder.Game.Map.CanonicalName);
                }
            }
        }

        [Fact]
        public void EachSkillLevelPlaysWithItsWeightsAndLoadout()
        {
            using (var driver = new GameDriver())
            {
                // The boot screen has loaded the maps.
                driver.RunUntil(() => driver.TopScreen is MainMenuScreen);
                var written = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Content", "AI", "Coarse2.txt"))
                    .Where(l => l.Contains('=') && l[0] != '#')
                    .Select(l => l.Split('='))
                    .ToList();
                var game = GameGenerator.GenerateGame("CoarseV2");
                foreach (AiSkillLevel level in Enum.GetValues(typeof(AiSkillLevel)))
                {
                    // The weights of the map and side, as written for Hard and Insane, perturbed below.
                    var weights = AiEngineFactory.GetAiEngine(game.Clone(), 1, level).Weights;
                    bool asWritten = written.All(w => weights.GetWeight(w[0]) == double.Parse(w[1], CultureInfo.InvariantCulture));
                    Assert.Equal(level >= AiSkillLevel.Hard, asWritten);

                    // Easy plays with no perks, Insane with all, the others with what the player has unlocked.
                    var stats = new PlayerStats();
                    AiGameOptionsSelector.SelectOptions(stats, 1, level);
                    var expected = level == AiSkillLevel.Easy ? ActivePerk.None : level == AiSkillLevel.Insane ? ActivePerk.All : ActivePerk.Heal;
                    Assert.Equal(expected, stats.ActivePerk);
                }
            }
        }

        /// <summary>
        /// Opens the row whose button shows current and picks choice from its list.
        /// </summary>
        private static void Choose(GameDriver driver, string current, string choice)
        {
            driver.Click(driver.FindText(current));
            driver.Step(10);
            driver.Click(driver.FindText(choice));
            driver.Step(10);
        }

        /// <summary>
        /// Buys an option of the match's MENU with coins.
        /// </summary>
        private static void BuyOption(GameDriver driver, string option)
        {
            driver.Click(driver.FindText("MENU"));
            driver.Step(10);
            driver.Click(driver.FindText(option));
            driver.Step();
        }

        /// <summary>
        /// Moves the unit at from to to: the unit, the destination cell, NEXT, then CONFIRM (with
        /// the attack the move offers first, if any). Each action bar slides in for 0.3 s (20
        /// frames) before its buttons are tapped.
        /// </summary>
        private static void Move(GameDriver driver, MapPosition from, MapPosition to)
        {
            driver.Click(driver.Find<UnitControl>(u => u.Unit != null && u.Unit.Position == from));
            driver.Step(20);
            var map = driver.Find<MapControl>();
            driver.Tap(map.Screen, map.GetCellRectangleInPixels(to.X, to.Y).Center.ToVector2() * map.ResolutionProvider.DeviceScale);
            driver.Step();
            driver.Click(driver.FindText("NEXT"));
            driver.Step(20);
            driver.Click(driver.FindText("CONFIRM"));
        }

        private static string[] Texts(Control control)
        {
            return Control.GetChildrenRecursively(control).OfType<TextBlock>().Select(t => t.Text).ToArray();
        }

        /// <summary>
        /// The settings file in the personal folder the game will have under home.
        /// </summary>
        private static void WriteSettings(string home, string json)
        {
            var oldHome = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            var folder = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify)).FullName;
            Environment.SetEnvironmentVariable("HOME", oldHome);
            File.WriteAllText(Path.Combine(folder, "settings.txt"), json);
        }
    }
}

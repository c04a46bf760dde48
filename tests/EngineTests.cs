/*
 * Runs the engine against the maps and AI weights copied beside the test binaries. A static
 * constructor registers every map XML with MapManager and, if no logger is set, installs one that
 * turns unexpected errors into exceptions. Each test builds a game with GameGenerator, adds units
 * directly with Place, and plays actions through a TurnBuilder, then checks money, power, hit
 * points, objectives and status. Moves take their seed from one shared FastRandom, and the seed
 * decides combat such as criticals. Several tests send states or actions through
 * NetworkTypeConversion and compare the serialized forms before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Tanks2Engine.Actions;
using Tanks2Engine.AI;
using Tanks2Engine.Config;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.NetworkHelpers;
using Tanks2Engine.Objectives;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using Tanks2WP8.Networking;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// The engine's jobs, on the maps and AI weights the app ships (copied to Content/).
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Folder beside the test binaries; maps are read from its Maps subfolder and AI weight
        /// files from its AI subfolder.
        /// </summary>
        private static readonly string Content = Path.Combine(AppContext.BaseDirectory, "Content");
        /// <summary>
        /// Every Move call draws the next int from this generator, so moves built one after another
        /// carry different seeds; the critical-hit test relies on that to keep drawing until one
        /// seed gives a critical.
        /// </summary>
        private static readonly FastRandom Seeds = new FastRandom(7);

        /// <summary>
        /// Runs once, before the class is first used, so every map is registered before any test
        /// asks GameGenerator for a game by name.
        /// </summary>
        static EngineTests()
        {
            // A logger installed earlier is kept. Otherwise unexpected exceptions, unexpected
            // messages and failed engine asserts throw inside the test instead of being only
            // logged.
            if (Logger.Instance == null)
                Logger.Instance = new FailingLogger();
            foreach (var file in Directory.GetFiles(Path.Combine(Content, "Maps"), "*.xml"))
            {
                // The file name is the canonical name; Maps/CoarseV2.xml registers as "CoarseV2",
                // the name the tests pass to GenerateGame.
                var name = Path.GetFileNameWithoutExtension(file);
                MapManager.Instance.AddMapByCanonicalName(name, new Map(name, XDocument.Load(file)));
            }
        }

        /// <summary>
        /// Adds the unit straight to game.Units, with no cost, turn or placement check, and returns
        /// it so a test can set its Hp or Flags.
        /// </summary>
        private static Unit Place(GameData game, UnitType type, int owner, int x, int y)
        {
            var unit = new Unit(type, owner) { Position = new MapPosition(x, y) };
            game.Units.Add(unit);
            return unit;
        }

        private static MoveUnitAction Move(Unit unit, int x, int y, MapPosition? target = null)
        {
            // A null target makes a plain move; a target makes the unit attack that square once it
            // reaches the destination.
            return new MoveUnitAction(Seeds.NextInt()) { UnitId = unit.Id, Destination = new MapPosition(x, y), AttackTarget = target };
        }

        [Fact]
        public void MapsLoadAndGenerateGames()
        {
            // Every shipped map, the tutorial included, must generate a valid game.
            var names = new[] { "CoarseV2", "BoomTownV3", "LessTraveledV2", "MtDoomV2", "OasisV2", "PortOfCallV2", "TheWindV2", "Tutorial" };
            var terrains = new HashSet<TerrainType>();
            foreach (var name in names)
            {
                var game = GameGenerator.GenerateGame(name);
                var map = game.Map;
                // All shipped maps are 15 rows high.
                Assert.Equal(15, map.Height);
                for (int player = 0; player < 2; player++)
                {
                    // Each player starts holding exactly one position, its own barracks start
                    // position.
                    Assert.Equal(TerrainType.Barracks, map[map.StartPositions[player]]);
                    Assert.Equal(new[] { map.StartPositions[player] }, game.CapturedPositions[player]);
                }
                // Each Wall tile of the map gets one ownerless wall unit (owner -1), so the two
                // counts must match.
                Assert.Equal(map.Positions().Count(p => map[p] == TerrainType.Wall), game.Units.Count(u => u.Type == UnitType.Wall && u.Owner == -1));
                terrains.UnionWith(map.Positions().Select(p => map[p]));
            }

            // Taken together, the maps use every TerrainType value at least once.
            Assert.Equal(Enum.GetValues(typeof(TerrainType)).Length, terrains.Count);
            Assert.Equal("PortOfCallV2", MapManager.Instance.ConvertToCanonicalName("Port of Call", GameConfig.Instance.CurrentRuleSetVersion));
            Assert.Equal("Mt. Doom", MapManager.Instance.ConvertToUiName("MtDoomV2"));
        }

        [Fact]
        public void JoinSetsTheJoiningPlayersHeroAndPerks()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            // Move number 1 makes the join the second player's, so the chosen loadout must land in
            // PlayerStats[1] and leave player 0's passive perk at None.
            game.MoveNumber = 1;
            var join = new JoinGameAction { HeroType = UnitType.Medic, ActivePerk = ActivePerk.Magnet, PassivePerk = PassivePerk.Shield, Skin = Skin.Camouflage };
            new TurnBuilder(game).PlayAction(join);

            var stats = game.PlayerStats[1];
            Assert.Equal(new object[] { UnitType.Medic, ActivePerk.Magnet, PassivePerk.Shield, Skin.Camouflage },
                new object[] { stats.HeroUnit, stats.ActivePerk, stats.PassivePerk, stats.Skin });
            Assert.Equal(PassivePerk.None, game.PlayerStats[0].PassivePerk);
            // The join is kept in ActionsPlayed as the very same object, not a copy.
            Assert.Same(join, game.ActionsPlayed.Single());
        }

        [Fact]
        public void BuyPlacesTheUnitOnAnOwnEmptyBarracks()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            var tb = new TurnBuilder(game);
            var own = game.Map.StartPositions[0];
            // Only a player's own barracks can be a buy target; the opponent's start position is
            // refused.
            Assert.False(tb.IsBuyTarget(game.Map.StartPositions[1]));
            Assert.True(tb.IsBuyTarget(own) && tb.CanBuyUnitOfType(UnitType.Tank));

            var buy = new BuyAction { Position = own, UnitType = UnitType.Tank };
            tb.PlayAction(buy);

            Assert.Equal(UnitType.Tank, tb.GetUnitById(buy.UnitId).Type);
            Assert.Equal(own, tb.GetUnitById(buy.UnitId).Position);
            // The test takes 200 as the starting money and 150 as the tank's price.
            Assert.Equal(200 - 150, game.PlayerStats[0].Money);
            Assert.Equal(GameConfig.Instance.PowerForSpawningAUnit, game.PlayerStats[0].Power);
            // The bought tank now stands on the barracks, so it is no longer empty; the remaining
            // 50 is also too little for a second tank.
            Assert.False(tb.IsBuyTarget(own));
            Assert.False(tb.CanBuyUnitOfType(UnitType.Tank));
        }

        /// <summary>
        /// The tutorial script's moves, on Tutorial.xml: buy a Scout at (9,1), attack (7,5) from
        /// (8,5), the enemy's reply from (9,5), then boost, heal and capture the city at (6,2).
        /// </summary>
        [Fact]
        public void TutorialScriptPlaysOnTheTutorialMap()
        {
            var game = GameGenerator.GenerateGame("Tutorial");
            game.PlayerStats[0].ActivePerk = ActivePerk.Heal;
            game.PlayerStats[0].Money = 75;
            var tb = new TurnBuilder(game);
            // This enemy scout gets 2 Hp so that the bought scout's attack destroys it and earns
            // the Destroy objective.
            Place(game, UnitType.Scout, 1, 7, 5).Hp = 2;
            var enemy = Place(game, UnitType.Scout, 1, 11, 5);

            tb.PlayAction(new BuyAction { Position = new MapPosition(9, 1), UnitType = UnitType.Scout });
            var scout = tb.GetUnitByPosition(new MapPosition(9, 1));
            Assert.True(tb.FindPossibleMoves(scout).Contains(new MapPosition(8, 5)));
            tb.PlayAction(Move(scout, 8, 5, new MapPosition(7, 5)));
            Assert.Null(tb.GetUnitByPosition(new MapPosition(7, 5)));
            Assert.Equal(new[] { GameObjective.Destroy }, game.PlayerStats[0].ObjectivesEarned);
            // Ends player 0's turn, so the enemy scout at (11,5) can reply.
            tb.AdvanceToNextTurn();

            Assert.True(tb.FindPossibleMoves(enemy).Contains(new MapPosition(9, 5)));
            tb.PlayAction(Move(enemy, 9, 5, new MapPosition(8, 5)));
            Assert.True(scout.Hp < 10);
            tb.AdvanceToNextTurn();

            // Boosting sets power to exactly the heal perk's cost, and healing then spends all of
            // it, leaving 0.
            tb.PlayAction(new BoostPowerAction());
            Assert.Equal(ActivePerkInfo.GetCost(ActivePerk.Heal), game.PlayerStats[0].Power);
            tb.PlayAction(new HealPerkAction());
            Assert.Equal(0, game.PlayerStats[0].Power);

            var city = new MapPosition(6, 2);
            Assert.True(tb.FindPossibleMoves(scout).Contains(city));
            var toCity = Move(scout, city.X, city.Y);
            // GetCapturedType previews what the move would capture before the move is played.
            Assert.Equal(TerrainType.City, toCity.GetCapturedType(tb).TerrainType);
            tb.PlayAction(toCity);
            Assert.Contains(city, game.CapturedPositions[0]);
            Assert.True(scout.Flags.HasFlag(UnitFlags.Defending));
            // The end-of-turn data lists the city just taken as the only one occupied.
            Assert.Equal(new[] { city }, game.ComputeEndTurnData().CitiesOccupied);
            Assert.Equal(new[] { GameObjective.Destroy, GameObjective.CaptureCities }, game.PlayerStats[0].ObjectivesEarned);
        }

        [Fact]
        public void ACritReplaysAlikeFromTheSeed()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            var attacker = Place(game, UnitType.Tank, 0, 3, 7);
            var defender = Place(game, UnitType.Tank, 1, 5, 7);
            var other = game.Clone();
            var tb = new TurnBuilder(game);
            var target = new MapPosition(5, 7);

            // Each pass builds a move with a fresh seed; the loop stops at the first seed whose
            // combat preview is a critical attack.
            MoveUnitAction move;
            do
            {
                move = Move(attacker, 4, 7, target);
            } while (!move.GetCombatResults(tb).Single().IsCriticalAttack);

            var preview = move.GetCombatResults(tb).Single();
            // A critical hit deals twice the base tank-against-tank attack.
            Assert.Equal(2 * UnitInfo.GetBaseAttack(UnitType.Tank, UnitType.Tank), preview.DamageToDefender);
            tb.PlayAction(move);
            // Other was cloned before any action, and it replays the same move after a JSON round
            // trip. The units must end with the same Hp and positions, which shows that the
            // serialized seed alone fixes the outcome.
            new TurnBuilder(other).PlayAction(JsonRoundTrip(move));

            Assert.Equal(10 - preview.DamageToDefender, defender.Hp);
            Assert.Equal(10 - preview.DamageToAttacker, attacker.Hp);
            Assert.Equal(game.Units.Select(u => u.Hp + "@" + u.Position), other.Units.Select(u => u.Hp + "@" + u.Position));
        }

        [Fact]
        public void EachActivePerkSpendsPowerAndActs()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            var tb = new TurnBuilder(game);
            var stats = game.PlayerStats[0];
            var tank = Place(game, UnitType.Tank, 0, 4, 7);
            var enemy = Place(game, UnitType.Tank, 1, 5, 7);
            tank.Hp = 3;

            // Power is reset to 1000 before each perk, so the drop measured afterwards is that
            // perk's cost alone, whatever earlier perks spent.
            void Play(GameAction action, ActivePerk perk)
            {
                stats.Power = 1000;
                tb.PlayAction(action);
                Assert.Equal(1000 - ActivePerkInfo.GetCost(perk), stats.Power);
            }

            Play(new HealPerkAction(), ActivePerk.Heal);
            // Heal adds MedicHealHp to the tank that was set to 3 Hp.
            Assert.Equal(3 + GameConfig.Instance.MedicHealHp, tank.Hp);

            int range = MovementLogic.GetMovementRange(tank, tb, true);
            Play(new ChargePerkAction(), ActivePerk.Charge);
            // Charge doubles the tank's movement range compared with the range just measured.
            Assert.Equal(2 * range, MovementLogic.GetMovementRange(tank, tb, true));

            int damage = CombatLogic.GetCombatResults(tb, tank, enemy.Position).Single().DamageToDefender;
            Play(new WeaponsFreePerkAction(), ActivePerk.DoubleDamage);
            Assert.Equal(2 * damage, CombatLogic.GetCombatResults(tb, tank, enemy.Position).Single().DamageToDefender);

            var hover = new HoverPerkAction { UnitId = tank.Id };
            Play(hover, ActivePerk.Hover);
            // With the Hover flag set, a tank pays 1 to cross water.
            Assert.Equal(1, UnitInfo.GetMovementCost(tank.Type, TerrainType.Water, tank.Flags));

            var drop = new DeepStrikePerkAction { Position = new MapPosition(0, 0) };
            // Deep strike drops a scout at (0,0) that cannot move in the turn it arrives.
            Play(drop, ActivePerk.DeepStrike);
            Assert.Equal(UnitType.Scout, tb.GetUnitById(drop.UnitId).Type);
            Assert.False(tb.CanMoveUnit(drop.UnitId));

            // The strike aimed at (1,1) also damages the dropped scout at (0,0), its diagonal
            // neighbour, by AirStrikeDamage.
            Play(new AirStrikePerkAction { Target = new MapPosition(1, 1) }, ActivePerk.AirStrike);
            Assert.Equal(10 - GameConfig.Instance.AirStrikeDamage, tb.GetUnitById(drop.UnitId).Hp);

            Play(new MagnetPerkAction(), ActivePerk.Magnet);
            Assert.True(enemy.Flags.HasFlag(UnitFlags.Magnetized));
            // After one turn change the magnetized enemy cannot move and the tank's hover flag is
            // gone; after the next change the magnet flag is cleared too.
            tb.AdvanceToNextTurn();
            Assert.False(tb.CanMoveUnit(enemy.Id));
            Assert.False(tank.Flags.HasFlag(UnitFlags.Hover));
            tb.AdvanceToNextTurn();
            Assert.False(enemy.Flags.HasFlag(UnitFlags.Magnetized));
        }

        [Fact]
        public void AiTurnPlaysLegalActions()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            game.PlayerStats[0].HeroUnit = UnitType.Commando;
            game.PlayerStats[0].ActivePerk = ActivePerk.DeepStrike;
            game.PlayerStats[0].Power = 250;
            game.PlayerStats[0].Money = 600;
            Place(game, UnitType.Scout, 0, 3, 3);
            Place(game, UnitType.Tank, 0, 4, 6);
            Place(game, UnitType.Tank, 1, 4, 8);
            // Snapshot taken before the AI plays, because ComputeTurn changes game; the actions
            // are checked and replayed on this copy.
            var before = game.Clone();

            var weights = new WeightSet(File.ReadAllText(Path.Combine(Content, "AI", "Coarse1.txt")));
            var played = new AiEngine(game, weights, AiSkillLevel.Hard).ComputeTurn().ActionsPlayed;
            Assert.Contains(played, a => a is BuyAction);
            Assert.Contains(played, a => a is MoveUnitAction);

            var tb = new TurnBuilder(before);
            foreach (var action in played)
            {
                if (action is BuyAction buy)
                    Assert.True(tb.IsBuyTarget(buy.Position) && tb.CanBuyUnitOfType(buy.UnitType));
                if (action is DeepStrikePerkAction drop)
                    Assert.True(tb.GetDeepStrikePositions().Contains(drop.Position));
                if (action is MoveUnitAction move)
                {
                    var unit = tb.GetUnitById(move.UnitId);
                    Assert.True(tb.CanMoveUnit(unit.Id) && tb.FindPossibleMoves(unit).Contains(move.Destination));
                    Assert.True(!move.AttackTarget.HasValue
                        || CombatLogic.GetPossibleAttackPositions(before.Map, move.Destination, unit.Type).Contains(move.AttackTarget.Value));
                }
                // Each action is checked against the replay state as it stands at that step, then
                // a clone of it is played so the replay does not reuse the objects the AI played.
                tb.PlayAction(action.Clone());
            }

            // Replaying the AI's actions must leave money and power at zero or more, and the units
            // must serialize the same as in the game the AI changed.
            Assert.True(before.PlayerStats[0].Money >= 0 && before.PlayerStats[0].Power >= 0);
            Assert.Equal(JsonConvert.SerializeObject(game.Units), JsonConvert.SerializeObject(before.Units));
        }

        [Fact]
        public void AiDropsItsDeepStrikeOutOfEnemyFire()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            game.PlayerStats[0].ActivePerk = ActivePerk.DeepStrike;
            game.PlayerStats[0].Power = 250;
            Place(game, UnitType.Tank, 0, 4, 3);
            var enemy = Place(game, UnitType.Tank, 1, 4, 6);
            // After this call, reach holds every square the enemy tank could attack once it has
            // moved; the AI's drop square must lie outside it.
            var moves = game.Map.GetPositionSet();
            var reach = game.Map.GetPositionSet();
            CombatLogic.GetMovesAndAttackPositions(new TurnBuilder(game), enemy, moves, reach);

            var weights = new WeightSet(File.ReadAllText(Path.Combine(Content, "AI", "Coarse1.txt")));
            var played = new AiEngine(game, weights, AiSkillLevel.Hard).ComputeTurn().ActionsPlayed;
            Assert.False(reach.Contains(played.OfType<DeepStrikePerkAction>().Single().Position));
        }

        [Fact]
        public void EndOfTurnPaysAndCityPointsWin()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            // The first city goes to player 0 and the second to player 1, so each player holds one
            // city.
            var cities = game.Map.GetCapturablePositions().Where(p => game.Map[p] == TerrainType.City).ToList();
            game.CapturedPositions[0].Add(cities[0]);
            game.CapturedPositions[1].Add(cities[1]);
            game.PlayerStats[0].PassivePerk = PassivePerk.Banker;
            var tb = new TurnBuilder(game);

            tb.AdvanceToNextTurn();
            var paid = game.PlayerStats[0];
            // Money, power and city points of player 0 after one end of turn, holding its barracks
            // and one city and having the Banker perk.
            Assert.Equal(new[] { 200 + 40 + 100, 10, 1 }, new[] { paid.Money, paid.Power, paid.CityPoints });
            Assert.Equal(GameStatus.InProgress, game.Status);

            // Player 1 is one point short of winning; its next end of turn adds a point for its
            // city and ends the game.
            game.PlayerStats[1].CityPoints = GameConfig.Instance.CityPointsToWin - 1;
            tb.AdvanceToNextTurn();
            Assert.Equal(GameStatus.Player2Won, game.Status);
            Assert.True(tb.IsWinner(1));
            Assert.Contains(GameObjective.BeatOpponent, game.PlayerStats[1].ObjectivesEarned);
            Assert.Contains(GameObjective.LoseGame, game.PlayerStats[0].ObjectivesEarned);
        }

        [Fact]
        public void ResigningHandsTheWinToTheOtherPlayer()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            game.MoveNumber = 10;
            game.PlayerStats[0].CityPoints = 3;

            // Passing true resigns the player to move; at move 10 that is the side GameStatus
            // calls Player1, and index 1 wins despite player 0's 3 city points.
            new TurnBuilder(game).AdvanceToNextTurn(true);

            Assert.Equal(GameStatus.Player1Resigned, game.Status);
            Assert.True(new TurnBuilder(game).IsWinner(1));
            // The resignation gives each side exactly one objective: a win for index 1, a loss for
            // index 0.
            Assert.Equal(new[] { GameObjective.BeatOpponent }, game.PlayerStats[1].ObjectivesEarned);
            Assert.Equal(new[] { GameObjective.LoseGame }, game.PlayerStats[0].ObjectivesEarned);
        }

        [Fact]
        public void GameStateAndActionsRoundTripThroughJson()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            game.MoveNumber = 3;
            game.PlayerStats[1].ActivePerk = ActivePerk.AirStrike;
            game.PlayerStats[1].ObjectivesEarned = new List<GameObjective> { GameObjective.CaptureCities };
            // Two flags combined, to check that a set of several flags survives the trip.
            Place(game, UnitType.Medic, 1, 2, 3).Flags = UnitFlags.Hover | UnitFlags.Defending;

            // The app sends the state as NetworkOperations.SerializeGameState writes it and reads it back as a GameState.
            var back = NetworkTypeConversion.CovertToGameData(NetworkOperations.SerializeGameState(game), null, "CoarseV2", 3, (int)GameStatus.InProgress);
            // Both states are compared as serialized network states, because the comparison needs
            // no equality defined on GameData.
            var state = JsonConvert.SerializeObject(NetworkTypeConversion.ConvertGameState(game));
            Assert.Equal(state, JsonConvert.SerializeObject(NetworkTypeConversion.ConvertGameState(back)));
            Assert.Equal(game.Map.StartPositions, back.Map.StartPositions);

            var actions = new List<GameAction>
            {
                new JoinGameAction { HeroType = UnitType.Mech, ActivePerk = ActivePerk.Hover, PassivePerk = PassivePerk.Banker, Skin = Skin.Camouflage },
                new BuyAction { Position = new MapPosition(1, 1), UnitType = UnitType.Javelin },
                new MoveUnitAction(123) { UnitId = Guid.NewGuid(), Destination = new MapPosition(2, 2), AttackTarget = new MapPosition(2, 3) },
                new MoveUnitAction(5) { UnitId = Guid.NewGuid(), Destination = new MapPosition(4, 4) },
                new AirStrikePerkAction { Target = new MapPosition(6, 7) },
                new DeepStrikePerkAction { Position = new MapPosition(0, 0) },
                new HoverPerkAction { UnitId = Guid.NewGuid() },
                new HealPerkAction(), new ChargePerkAction(), new WeaponsFreePerkAction(), new MagnetPerkAction(), new BoostPowerAction()
            };
            var packed = NetworkTypeConversion.SerializeActions(actions);
            // In the wire form, each action carries a __type of the form Name:#Namespace, which
            // picks the type when it is read back.
            Assert.Contains("\"__type\":\"MoveUnitAction:#NetworkTypes.Actions\"", packed[2]);
            var unpacked = NetworkTypeConversion.ConvertToActions(packed);
            Assert.Equal(actions.Select(a => a.GetType()), unpacked.Select(a => a.GetType()));
            // Serializing the read-back actions again gives identical strings, so no field of
            // these actions is lost on the way.
            Assert.Equal(packed, NetworkTypeConversion.SerializeActions(unpacked));
        }

        [Fact]
        public void MeleeReturnsFireButRangedDoesNot()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            var tank = Place(game, UnitType.Tank, 0, 3, 7);
            var artillery = Place(game, UnitType.ThunderArtillery, 0, 4, 6);
            var enemy = Place(game, UnitType.Tank, 1, 4, 8);
            var tb = new TurnBuilder(game);

            // The adjacent tank takes return fire; the artillery shells the enemy two squares away
            // from where it stands and takes none.
            Assert.True(Move(tank, 4, 7, enemy.Position).GetCombatResults(tb).Single().DamageToAttacker > 0);
            var shelled = Move(artillery, 4, 6, enemy.Position).GetCombatResults(tb).ToList();
            Assert.Contains(shelled, r => r.Defender == enemy && r.DamageToDefender > 0);
            Assert.All(shelled, r => Assert.Equal(0, r.DamageToAttacker));

            // Return fire that kills the attacker earns the defender's owner the kill.
            tank.Hp = 1;
            tb.PlayAction(Move(tank, 4, 7, enemy.Position));
            Assert.DoesNotContain(tank, game.Units);
            Assert.Equal(new[] { GameObjective.Destroy }, game.PlayerStats[1].ObjectivesEarned);
            // The attacker's objectives stay null, because dying earns nothing.
            Assert.Null(game.PlayerStats[0].ObjectivesEarned);
        }

        [Fact]
        public void AWallBlocksUntilItIsDestroyed()
        {
            var game = GameGenerator.GenerateGame("CoarseV2");
            var tank = Place(game, UnitType.Tank, 0, 8, 4);
            // The wall unit that CoarseV2 places at (8,5).
            var wall = game.Units.Single(u => u.Position == new MapPosition(8, 5));
            var tb = new TurnBuilder(game);
            Assert.False(tb.FindPossibleMoves(tank).Contains(wall.Position));
            // The AI's cached distances cost a wall's square more than open ground.
            var city = tb.GetDistanceMaps(UnitType.Tank).Keys.First();
            // Cost recorded from the first city in the AI's distance cache to the wall's square,
            // while the wall still stands.
            int throughWall = tb.GetDistanceMaps(UnitType.Tank)[city][wall.Position];

            // With 1 Hp left, the wall is destroyed by the attack. That pays KillWallMoney and
            // PowerForDestroyingAWall but earns no Destroy objective.
            wall.Hp = 1;
            tb.PlayAction(Move(tank, 8, 4, wall.Position));

            Assert.DoesNotContain(wall, game.Units);
            Assert.True(tb.GetDistanceMaps(UnitType.Tank)[city][wall.Position] < throughWall);
            Assert.Equal(200 + GameConfig.Instance.KillWallMoney, game.PlayerStats[0].Money);
            Assert.Equal(GameConfig.Instance.PowerForDestroyingAWall, game.PlayerStats[0].Power);
            Assert.Null(game.PlayerStats[0].ObjectivesEarned);
            var next = Place(game, UnitType.Tank, 0, 7, 5);
            // A fresh TurnBuilder finds the cleared square reachable for another tank placed next
            // to it.
            Assert.True(new TurnBuilder(game).FindPossibleMoves(next).Contains(wall.Position));
        }

        private static GameAction JsonRoundTrip(GameAction action)
        {
            // Sends one action through the same serialize-and-read path the network uses and
            // returns the copy read back.
            return NetworkTypeConversion.ConvertToActions(NetworkTypeConversion.SerializeActions(new[] { action })).Single();
        }

        /// <summary>
        /// Ignores expected exceptions, suspicious actions and events, but throws on unexpected
        /// exceptions, unexpected messages, errors and failed asserts, so engine faults fail the
        /// test.
        /// </summary>
        private class FailingLogger : ILogger
        {
            public void LogExpectedException(string context, Exception e) { }
            public void LogUnexpectedException(string context, Exception e) { throw e; }
            public void LogUnexpected(string message) { throw new InvalidOperationException(message); }
            public void LogSuspiciousAction(string s) { }
            public void Assert(bool condition, string message) { if (!condition) throw new InvalidOperationException(message); }
            public void LogEvent(string eventName, params KeyValuePair<string, string>[] parameters) { }
            public void LogError(Exception e) { throw e; }
        }
    }
}

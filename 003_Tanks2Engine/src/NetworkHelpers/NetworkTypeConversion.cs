/*
 * Converts game state, player stats, units and player actions between the engine's core types and
 * the NetworkTypes shapes, in both directions. Enum values cross as plain integers, so each enum's
 * numeric values must match on both sides. Incoming actions arrive as JSON strings in a packed
 * type-tag format: DeserializeNetworkAction rewrites them into Json.NET's $type form, checks every
 * $type with IsActionTypeName, then deserializes, and ConvertAction maps the result to an engine
 * action. SerializeActions runs the reverse path: it converts engine actions to network ones,
 * serializes them with Json.NET type names and rewrites those names back into the packed format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Utilities;
using CoreGameData = Tanks2Engine.Game.GameData;
using CorePlayerStats = Tanks2Engine.Game.PlayerStats;

namespace Tanks2Engine.NetworkHelpers
{
    public static class NetworkTypeConversion
    {
        /// <summary>
        /// Builds the network snapshot for exactly two players: capture lists and stats are copied
        /// from indices 0 and 1, and every unit passes through ConvertUnit.
        /// </summary>
        public static NetworkTypes.GameState ConvertGameState(CoreGameData gameData)
        {
            var gameState = new NetworkTypes.GameState()
            {
                CapturedPositions = new List<NetworkTypes.MapPosition>[2],
            };

            gameState.CapturedPositions[0] = gameData.CapturedPositions[0].Select(p => new NetworkTypes.MapPosition(p.X, p.Y)).ToList();
            gameState.CapturedPositions[1] = gameData.CapturedPositions[1].Select(p => new NetworkTypes.MapPosition(p.X, p.Y)).ToList();

            gameState.PlayerStats = new NetworkTypes.PlayerStats[2];
            gameState.PlayerStats[0] = ConvertPlayerStats(gameData.PlayerStats[0]);
            gameState.PlayerStats[1] = ConvertPlayerStats(gameData.PlayerStats[1]);

            gameState.Units = gameData.Units.Select(ConvertUnit).ToList();

            return gameState;
        }

        /// <summary>
        /// Copies stats field by field, casting the perk, hero and skin enums to int.
        /// ObjectivesEarned is set only when the source list is non-null and non-empty, so for both
        /// null and empty input the new object keeps its own default.
        /// </summary>
        public static NetworkTypes.PlayerStats ConvertPlayerStats(CorePlayerStats playerStats)
        {
            var player = new NetworkTypes.PlayerStats()
            {
                CityPoints = playerStats.CityPoints,
                Money = playerStats.Money,
                Power = playerStats.Power,
                ActivePerk = (int)playerStats.ActivePerk,
                PassivePerk = (int)playerStats.PassivePerk,
                HeroUnit = (int)playerStats.HeroUnit,
                Skin = (int)playerStats.Skin,
            };
            
            if (playerStats.ObjectivesEarned != null && playerStats.ObjectivesEarned.Count > 0)
            {
                player.ObjectivesEarned = playerStats.ObjectivesEarned.Select(o => (int)o).ToList();
            }

            return player;
        }

        /// <summary>
        /// Inverse of the overload above, casting the ints back to engine enums. C# does not
        /// range-check such casts, so an unknown number yields an enum value with no named member
        /// rather than an error.
        /// </summary>
        public static CorePlayerStats ConvertPlayerStats(NetworkTypes.PlayerStats playerStats)
        {
            var player = new CorePlayerStats()
            {
                CityPoints = playerStats.CityPoints,
                Money = playerStats.Money,
                Power = playerStats.Power,
                ActivePerk = (Perks.ActivePerk)playerStats.ActivePerk,
                PassivePerk = (Perks.PassivePerk)playerStats.PassivePerk,
                HeroUnit = (Units.UnitType)playerStats.HeroUnit,
                Skin = (Units.Skin)playerStats.Skin,
            };

            if (playerStats.ObjectivesEarned != null && playerStats.ObjectivesEarned.Count > 0)
            {
                player.ObjectivesEarned = playerStats.ObjectivesEarned.Select(o => (Objectives.GameObjective)o).ToList();
            }

            return player;
        }

        /// <summary>
        /// Position is rebuilt as a new NetworkTypes.MapPosition from X and Y, while Type and Flags
        /// cross by numeric value.
        /// </summary>
        public static NetworkTypes.Unit ConvertUnit(Units.Unit unit)
        {
            var networkUnit = new NetworkTypes.Unit();

            networkUnit.Hp = unit.Hp;
            networkUnit.Id = unit.Id;
            networkUnit.Owner = unit.Owner;
            networkUnit.Position = new NetworkTypes.MapPosition(unit.Position.X, unit.Position.Y);
            networkUnit.Type = (NetworkTypes.UnitType)unit.Type;
            networkUnit.Flags = (int)unit.Flags;

            return networkUnit;
        }

        /// <summary>
        /// The unit is built through its constructor, which takes type and owner, and the remaining
        /// fields are then set by initializer.
        /// </summary>
        public static Units.Unit ConvertUnit(NetworkTypes.Unit unit)
        {
            var coreUnit = new Units.Unit((Units.UnitType)unit.Type, unit.Owner)
            {
                Hp = unit.Hp,
                Id = unit.Id,
                Position = new Maps.MapPosition(unit.Position.X, unit.Position.Y),
                Flags = (Units.UnitFlags)unit.Flags
            };
            // A unit that arrives without an id (Guid.Empty) gets a fresh Guid. The new id differs
            // on each call, so converting the same data twice gives such a unit two different ids.
            if (coreUnit.Id == Guid.Empty)
            {
                coreUnit.Id = Guid.NewGuid();
            }

            return coreUnit;
        }

        /// <summary>
        /// Rebuilds engine game data from a serialized NetworkTypes.GameState JSON string. The map
        /// is looked up by canonical name, and the move number and status come from the arguments.
        /// A null or empty state string returns null.
        /// </summary>
        public static CoreGameData CovertToGameData
        (
            string serializedState,
            List<string> serializedActions,
            string mapCanonicalName,
            int moveNumber,
            int status
        )
        {
            if (string.IsNullOrEmpty(serializedState)) return null;

            var gameState = Newtonsoft.Json.JsonConvert.DeserializeObject<NetworkTypes.GameState>(serializedState);
            var gameData = new CoreGameData()
            {
                Map = Maps.MapManager.Instance.GetMapByCanonicalName(mapCanonicalName),
                MoveNumber = moveNumber
            };

            // The core arrays are indexed directly, so CoreGameData must already provide
            // CapturedPositions and PlayerStats with at least two slots each.
            gameData.CapturedPositions[0] = gameState.CapturedPositions[0].Select(p => new Maps.MapPosition(p.X, p.Y)).ToList();
            gameData.CapturedPositions[1] = gameState.CapturedPositions[1].Select(p => new Maps.MapPosition(p.X, p.Y)).ToList();

            gameData.PlayerStats[0] = ConvertPlayerStats(gameState.PlayerStats[0]);
            gameData.PlayerStats[1] = ConvertPlayerStats(gameState.PlayerStats[1]);

            // Units are appended to the existing list, and each one passes through ConvertUnit,
            // which fills in missing ids.
            gameData.Units.AddRange(gameState.Units.Select(ConvertUnit));

            gameData.Status = (Game.GameStatus)status;

            return gameData;
        }
        
        /// <summary>
        /// Each string goes through DeserializeNetworkAction and then ConvertAction, and actions
        /// that ConvertAction maps to null are dropped. The whole list is built in one pass inside
        /// the try. If any single string fails to parse or is rejected, the exception is caught and
        /// an empty list is returned, so one bad entry discards all of them. Null input also yields
        /// an empty list.
        /// </summary>
        public static List<Actions.GameAction> ConvertToActions(IEnumerable<string> serializedActions)
        {
            var actions = new List<Actions.GameAction>();

            if (serializedActions != null)
            {
                try
                {
                    return serializedActions.Select(s => ConvertAction(DeserializeNetworkAction(s))).Where(s => s != null).ToList();
                }
                catch
                { 
                }
            }

            return actions;
        }
        
        /// <summary>
        /// Turns one packed action string into a network action object. For example,
        /// "__type":"BuyAction:#NetworkTypes.Actions" becomes
        /// "$type":"NetworkTypes.Actions.BuyAction:#NetworkTypes.Actions" after the first
        /// replacement. After the second it becomes "$type":"NetworkTypes.Actions.BuyAction,
        /// NetworkTypes", the assembly-qualified form Json.NET reads.
        /// </summary>
        private static NetworkTypes.Actions.GameAction DeserializeNetworkAction(string s)
        {
            // promote from the "packed" format we used to send to the cloudscript service
            s = s.Replace("\"__type\":\"", "\"$type\":\"NetworkTypes.Actions.");
            s = s.Replace(":#NetworkTypes.Actions", ", NetworkTypes");

            // The text is parsed into a token tree first, so that every $type, including any
            // nested deep inside the object, can be checked before any object is created.
            var token = JToken.Parse(s);
            var container = token as JContainer;
            if (container != null)
            {
                foreach (var property in container.DescendantsAndSelf().OfType<JProperty>())
                {
                    // Any $type that is not a plain NetworkTypes.Actions type stops
                    // deserialization with an exception, which ConvertToActions catches.
                    if (property.Name == "$type" && !IsActionTypeName(property.Value))
                    {
                        throw new JsonSerializationException("Unexpected type in serialized action.");
                    }
                }
            }

            // TypeNameHandling.All lets the $type names choose the concrete action classes, and
            // the loop above limits which names can reach this point.
            var settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.All
            };

            // Deserialize from the same parsed tree that was checked, so both see the same "$type".
            return token.ToObject<NetworkTypes.Actions.GameAction>(JsonSerializer.Create(settings));
        }

        /// <summary>
        /// Accepts only strings of the form NetworkTypes.Actions.&lt;name&gt;, NetworkTypes. The
        /// prefix is 21 characters and the suffix 14, so the string must be longer than 35
        /// characters to leave a non-empty middle. For example, NetworkTypes.Actions.BuyAction,
        /// NetworkTypes yields BuyAction and passes.
        /// </summary>
        private static bool IsActionTypeName(JToken value)
        {
            const string prefix = "NetworkTypes.Actions.";
            const string suffix = ", NetworkTypes";

            if (value == null || value.Type != JTokenType.String) return false;

            var name = (string)value;
            if (name.Length <= prefix.Length + suffix.Length
                || !name.StartsWith(prefix, StringComparison.Ordinal)
                || !name.EndsWith(suffix, StringComparison.Ordinal))
            {
                return false;
            }

            var typeName = name.Substring(prefix.Length, name.Length - prefix.Length - suffix.Length);
            // Commas and square brackets are how type names carry generic arguments or extra
            // assembly parts, so a middle containing any of them is rejected.
            return typeName.IndexOfAny(new[] { ',', '[', ']' }) < 0;
        }

        /// <summary>
        /// Maps each network action class to its engine counterpart through a chain of type tests.
        /// Enum fields are cast by number, and positions are copied into new Maps.MapPosition
        /// values. An unmatched type reaches the Logger assert and returns null, which
        /// ConvertToActions filters out.
        /// </summary>
        public static Actions.GameAction ConvertAction(NetworkTypes.Actions.GameAction action)
        {
            if (action is NetworkTypes.Actions.BuyAction)
            {
                var buyAction = action as NetworkTypes.Actions.BuyAction;
                return new Actions.BuyAction
                {
                    Position = new Maps.MapPosition() { X = buyAction.Position.X, Y = buyAction.Position.Y },
                    UnitType = (Units.UnitType)buyAction.UnitType,
                    UnitId = buyAction.UnitId
                };
            }

            if (action is NetworkTypes.Actions.JoinGameAction)
            {
                var joinAction = action as NetworkTypes.Actions.JoinGameAction;
                return new JoinGameAction
                {
                    HeroType = (Units.UnitType)joinAction.HeroType,
                    ActivePerk = (Perks.ActivePerk)joinAction.ActivePerk,
                    PassivePerk = (Perks.PassivePerk)joinAction.PassivePerk,
                    Skin = (Units.Skin)joinAction.Skin,
                };
            }

            if (action is NetworkTypes.Actions.MoveUnitAction)
            {
                var moveAction = action as NetworkTypes.Actions.MoveUnitAction;
                // The seed is passed through the constructor rather than set in the initializer.
                var result = new Actions.MoveUnitAction(moveAction.Seed)
                {
                    UnitId = moveAction.UnitId,
                    Destination = new Maps.MapPosition() { X = moveAction.Destination.X, Y = moveAction.Destination.Y },
                };
                // On the network side AttackTarget is a reference that may be null. It is copied
                // only when present; otherwise the engine action keeps its default.
                if (moveAction.AttackTarget != null)
                {
                    result.AttackTarget = new Maps.MapPosition() { X = moveAction.AttackTarget.X, Y = moveAction.AttackTarget.Y };
                }

                return result;
            }

            if (action is NetworkTypes.Actions.HealPerkAction)
            {
                return new HealPerkAction();
            }

            if (action is NetworkTypes.Actions.ChargePerkAction)
            {
                return new ChargePerkAction();
            }

            if (action is NetworkTypes.Actions.WeaponsFreePerkAction)
            {
                return new WeaponsFreePerkAction();
            }

            if (action is NetworkTypes.Actions.AirStrikePerkAction)
            {
                var airStrikeAction = action as NetworkTypes.Actions.AirStrikePerkAction;
                return new Tanks2Engine.Actions.AirStrikePerkAction()
                {
                    Target = new Maps.MapPosition() { X = airStrikeAction.Target.X, Y = airStrikeAction.Target.Y },
                };
            }

            if (action is NetworkTypes.Actions.DeepStrikePerkAction)
            {
                var deepStrikeAction = action as NetworkTypes.Actions.DeepStrikePerkAction;
                return new Tanks2Engine.Actions.DeepStrikePerkAction()
                {
                    Position = new Maps.MapPosition() { X = deepStrikeAction.Position.X, Y = deepStrikeAction.Position.Y },
                    UnitId = deepStrikeAction.UnitId
                };
            }

            if (action is NetworkTypes.Actions.HoverPerkAction)
            {
                var hoverAction = action as NetworkTypes.Actions.HoverPerkAction;
                return new Tanks2Engine.Actions.HoverPerkAction()
                {
                    UnitId = hoverAction.UnitId
                };
            }

            if (action is NetworkTypes.Actions.MagnetPerkAction)
            {
                return new Tanks2Engine.Actions.MagnetPerkAction();
            }

            if (action is NetworkTypes.Actions.BoostPowerAction)
            {
                return new Tanks2Engine.Actions.BoostPowerAction();
            }
            
            Logger.Instance.Assert(false, "Unknown type in ConvertAction");
            return null;
        }

        /// <summary>
        /// Reverse mapping used by SerializeActions, covering the same set of action classes.
        /// Unmatched types here also end at the Logger assert and return null.
        /// </summary>
        public static NetworkTypes.Actions.GameAction ConvertAction(Tanks2Engine.Actions.GameAction action)
        {
            if (action is JoinGameAction)
            {
                var joinAction = action as JoinGameAction;

                return new NetworkTypes.Actions.JoinGameAction()
                {
                   HeroType = (NetworkTypes.UnitType)joinAction.HeroType,
                   ActivePerk = (int)joinAction.ActivePerk,
                   PassivePerk = (int)joinAction.PassivePerk,
                   Skin = (int)joinAction.Skin,
                };
            }

            if (action is BuyAction)
            {
                var buyAction = action as BuyAction;

                return new NetworkTypes.Actions.BuyAction()
                {
                    Position = new NetworkTypes.MapPosition() { X = buyAction.Position.X, Y = buyAction.Position.Y },
                    UnitType = (NetworkTypes.UnitType)buyAction.UnitType,
                    UnitId = buyAction.UnitId,
                };
            }

            if (action is MoveUnitAction)
            {
                var moveAction = action as MoveUnitAction;
                var result = new NetworkTypes.Actions.MoveUnitAction()
                {
                    UnitId = moveAction.UnitId,
                    Destination = new NetworkTypes.MapPosition() { X = moveAction.Destination.X, Y = moveAction.Destination.Y },
                    Seed = moveAction.Seed
                };
                // On the engine side AttackTarget is nullable, so HasValue decides whether the
                // network action carries a target. Without one, the network field stays unset.
                if (moveAction.AttackTarget.HasValue)
                {
                    result.AttackTarget = new NetworkTypes.MapPosition() { X = moveAction.AttackTarget.Value.X, Y = moveAction.AttackTarget.Value.Y };
                }

                return result;
            }

            if (action is HealPerkAction)
            {
                return new NetworkTypes.Actions.HealPerkAction();
            }

            if (action is ChargePerkAction)
            {
                return new NetworkTypes.Actions.ChargePerkAction();
            }

            if (action is WeaponsFreePerkAction)
            {
                return new NetworkTypes.Actions.WeaponsFreePerkAction();
            }

            if (action is AirStrikePerkAction)
            {
                var airStrikeAction = action as AirStrikePerkAction;
                return new NetworkTypes.Actions.AirStrikePerkAction()
                {
                    Target = new NetworkTypes.MapPosition() { X = airStrikeAction.Target.X, Y = airStrikeAction.Target.Y },
                };
            }

            if (action is DeepStrikePerkAction)
            {
                var deepStrikeAction = action as DeepStrikePerkAction;
                return new NetworkTypes.Actions.DeepStrikePerkAction()
                {
                    Position = new NetworkTypes.MapPosition() { X = deepStrikeAction.Position.X, Y = deepStrikeAction.Position.Y },
                    UnitId = deepStrikeAction.UnitId
                };
            }

            if (action is HoverPerkAction)
            {
                var hoverAction = action as HoverPerkAction;
                return new NetworkTypes.Actions.HoverPerkAction()
                {
                    UnitId = hoverAction.UnitId
                };
            }

            if (action is MagnetPerkAction)
            {
                return new NetworkTypes.Actions.MagnetPerkAction();
            }

            if (action is BoostPowerAction)
            {
                return new NetworkTypes.Actions.BoostPowerAction();
            }
            
            Logger.Instance.Assert(false, "Unknown type in ConvertAction");
            return null;
        }

        /// <summary>
        /// Null input gives an empty list. Each action is converted and then serialized with
        /// TypeNameHandling.Auto against the declared base type GameAction, so $type is written
        /// because the runtime type differs; the result is then rewritten into the packed form.
        /// </summary>
        public static List<string> SerializeActions(IEnumerable<Actions.GameAction> actions)
        {
            var serializedActions = new List<string>();
            if (actions == null)
            {
                return serializedActions;
            }

            foreach (var action in actions)
            {
                var network = ConvertAction(action);

                var serialized = JsonConvert.SerializeObject(network, typeof(NetworkTypes.Actions.GameAction), Formatting.None, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });

                // Reverses DeserializeNetworkAction's rewrite, so
                // "$type":"NetworkTypes.Actions.BuyAction, NetworkTypes" becomes
                // "__type":"BuyAction:#NetworkTypes.Actions". Each Replace works on the whole JSON
                // text, not only on the type property.
                serialized = serialized.Replace("$type", "__type");
                serialized = serialized.Replace("NetworkTypes.Actions.", string.Empty);
                serialized = serialized.Replace(", NetworkTypes", ":#NetworkTypes.Actions");
                serializedActions.Add(serialized);
            }

            return serializedActions;
        }
    }
}

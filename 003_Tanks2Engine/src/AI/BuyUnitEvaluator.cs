/*
 * Scores unit purchases for the current player at the given barracks and returns the chosen
 * BuyAction, or null. A purchase's score is a per-type weight times the move utility a
 * hypothetical unit of that type would get from that barracks, so it relies on the shared
 * MoveUnitEvaluator and the engine's weights. An optional save entry competes with the purchases,
 * letting the caller keep its money.
 */
using Tanks2Engine.Actions;
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2Engine.Perks;

namespace Tanks2Engine.AI
{
    public class BuyUnitEvaluator
    {
        readonly TurnBuilder _turnBuilder;
        readonly AiEngine _engine;
        readonly MoveUnitEvaluator _moveUnitEvaluator;
        private readonly AiSkillLevel _skillLevel;

        public BuyUnitEvaluator(AiEngine engine, MoveUnitEvaluator moveUnitEvaluator, AiSkillLevel skillLevel)
        {
            _skillLevel = skillLevel;
            _moveUnitEvaluator = moveUnitEvaluator;
            _engine = engine;
            _turnBuilder = engine.TurnBuilder;
        }

        /// <param name="ignoreOccupied">If this is set to true, it will assume that the space will become unoccupied</param>
        public BuyAction GetBuyAction(List<MapPosition> barracksLocations, bool allowSaving, bool ignoreOccupied)
        {
            UtilityHelper<BuyAction> utilityHelper = new UtilityHelper<BuyAction>(UtilityPolicy.Top3);
            UnitType hero = _turnBuilder.Game.PlayerStats[_turnBuilder.CurrentPlayer].HeroUnit;

            foreach (var barracks in barracksLocations)
            {
                //make sure we can buy a unit
                if (ignoreOccupied || !_turnBuilder.IsOccupied(barracks))
                {
                    //make sure we can buy each unit
                    for (int i = 0; i < 5; i++)
                    {
                        // Type values 0 to 4 are offered to every player; values 6 to 10 are only
                        // offered below, as hero units.
                        var unitType = (UnitType)i;

                        // On Easy, Scouts stop being offered once five or more exist.
                        if (_skillLevel == AiSkillLevel.Easy && unitType == UnitType.Scout && _turnBuilder.CountUnitsOfType(unitType) >= 5)
                        {
                            continue;
                        }                      

                        if (_turnBuilder.CanBuyUnitOfType(unitType))
                        {
                            utilityHelper.AddItem(CalculateUtility(barracks, unitType), new BuyAction { Position = barracks, UnitType = unitType });
                        }
                    }

                    // Hero All offers every type from 6 to 10, a single hero type offers just that
                    // one, and None offers no hero.
                    if (hero == UnitType.All)
                    {
                        for (int i = 6; i < 11; i++)
                        {
                            var unitType = (UnitType)i;

                            if (_turnBuilder.CanBuyUnitOfType(unitType))
                            {
                                utilityHelper.AddItem(CalculateUtility(barracks, unitType), new BuyAction { Position = barracks, UnitType = unitType });
                            }
                        }
                    }
                    else if (hero != UnitType.None)
                    {
                        if (_turnBuilder.CanBuyUnitOfType(hero))
                        {
                            utilityHelper.AddItem(CalculateUtility(barracks, hero), new BuyAction { Position = barracks, UnitType = hero });
                        }
                    }
                }
            }

            //so little if not nessecary (otherwise they save forever)
            if (allowSaving)
            {
                // The save entry carries a null item, so when it is the one chosen the method
                // returns null and nothing is bought.
                utilityHelper.AddItem(CalculateSaveUtility(), null);
            }
            return utilityHelper.BestItem;
        }

        private double CalculateSaveUtility()
        {
            // Money is divided by 100 before the falloff, so 450 becomes 4.5; the result is scaled
            // by the saver weight, using the Banker variant when the passive perk is Banker or
            // All.
            var strength = _turnBuilder.Game.PlayerStats[_turnBuilder.CurrentPlayer].Money / 100.0;
            var weightName = _turnBuilder.Game.PlayerStats[_turnBuilder.CurrentPlayer].PassivePerk != PassivePerk.Banker && _turnBuilder.Game.PlayerStats[_turnBuilder.CurrentPlayer].PassivePerk != PassivePerk.All ?
                "saverPreference" : "saverPreferenceBanker";

            var currentUtility = _engine.Weights.GetWeight(weightName) * UtilityUtils.ComputeFalloff(strength);
            return currentUtility;
        }

        /// <summary>
        /// The weight depends on both the unit type and how many of that type already exist,
        /// through GetWeightName.
        /// </summary>
        private double CalculateUtility(MapPosition pos, UnitType unitType)
        {
            //get weight of unit
            double unitTypeWeight = _engine.Weights.GetWeight(GetWeightName(unitType, _turnBuilder.CountUnitsOfType(unitType)));

            //evaluate unit movement
            double moveUtility;
            // Only the out utility is used; the unit is a new instance placed on the barracks and
            // is not added to the game.
            _moveUnitEvaluator.GetAction(new Unit(unitType, _turnBuilder.CurrentPlayer) { Position = pos}, out moveUtility);

            //return unitweight * unitMoveUtility
            return unitTypeWeight * moveUtility;
        }

        /// <summary>
        /// Builds keys such as buyTankSecond: a type label followed by First for 0 existing, Second
        /// for 1 and Nth for 2 or more. Flak cannons take the AntiAirHasAir label when the other
        /// player has air units, so none owned gives buyAntiAirHasAirFirst; any unlisted type uses
        /// Commando.
        /// </summary>
        private string GetWeightName(UnitType unitType, int existingCount)
        {
            var name = "";
            switch (unitType)
            {
                case UnitType.Scout:
                    name = "Scout";
                    break;
                case UnitType.Tank:
                    name = "Tank";
                    break;
                case UnitType.ThunderArtillery:
                    name = "Artillery";
                    break;
                case UnitType.Javelin:
                    name = "Javelin";
                    break;
                case UnitType.FlakCannon:
                    name = _turnBuilder.HasAirUnits(_turnBuilder.OtherPlayer) ? "AntiAirHasAir" : "AntiAir";
                    break;
                case UnitType.Bomber:
                    name = "Bomber";
                    break;
                case UnitType.Mech:
                    name = "Mech";
                    break;
                case UnitType.Medic:
                    name = "Medic";
                    break;
                case UnitType.DroneSwarm:
                    name = "Swarm";
                    break;
                case UnitType.MDV:
                    name = "MDV";
                    break;
                default:
                    name = "Commando";
                    break;
            }

            name = "buy" + name;

            if (existingCount == 0)
            {
                name += "First";
            }
            else if (existingCount == 1)
            {
                name += "Second";
            }
            else
            {
                name += "Nth";
            }

            return name;
        }
    }
}

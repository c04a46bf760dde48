/*
 * Drives one AI player's turn by asking for one action at a time and playing it on a shared
 * TurnBuilder until no action is left. Each request walks a fixed priority list: an affordable
 * active perk, clearing capturable tiles for capturing units, capturing barracks then cities,
 * defending owned barracks and cities at risk (skipped on Easy), buying a unit, then moving
 * non-capturing and then capturing units. The move, buy and perk evaluators all receive this
 * engine and read its TurnBuilder, Weights and Random, so every score reflects the state after the
 * actions already played this turn. Skill level decides how far the weights are mutated and
 * whether the defence step runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using Tanks2Engine.Perks;

namespace Tanks2Engine.AI
{
    public class AiEngine
    {
        /// <summary>
        /// Used to pick a random perk when the player's active perk is All; it is public and
        /// settable, so it can be replaced after construction.
        /// </summary>
        public FastRandom Random { get; set; }
        public TurnBuilder TurnBuilder { get; private set; }
        /// <summary>
        /// May hold a mutated copy of the weights passed to the constructor rather than those
        /// weights themselves.
        /// </summary>
        public WeightSet Weights { get; private set; }

        /// <summary>
        /// Not readonly because it is rebuilt on every action request when the active perk is All;
        /// it is null for the None and All perks.
        /// </summary>
        private PerkEvaluator _perkEvaluator;
        readonly BuyUnitEvaluator _buyUnitEvaluator;
        readonly MoveUnitEvaluator _moveUnitEvaluator;
        private readonly AiSkillLevel _skillLevel;

        /// <summary>
        /// Order matters: TurnBuilder is created before the evaluators because BuyUnitEvaluator
        /// reads engine.TurnBuilder in its constructor, and the move evaluator is created before
        /// the buy evaluator that takes it as an argument.
        /// </summary>
        public AiEngine(GameData game, WeightSet weights, AiSkillLevel skillLevel)
        {
            _skillLevel = skillLevel;
            TurnBuilder = new TurnBuilder(game);
            Weights = weights;
            // Mutations stack: Easy gets four Mutate calls (two here, two below), Normal gets two,
            // and any other level keeps the weights as given.
            if (skillLevel == AiSkillLevel.Easy || skillLevel == AiSkillLevel.Normal)
            {
                Weights = Weights.Mutate();
                Weights = Weights.Mutate();               
            }
            if (skillLevel == AiSkillLevel.Easy)
            {
                Weights = Weights.Mutate();
                Weights = Weights.Mutate();
            }

            _moveUnitEvaluator = new MoveUnitEvaluator(this, _skillLevel);
            _buyUnitEvaluator = new BuyUnitEvaluator(this, _moveUnitEvaluator, _skillLevel);
            // Chooses the perk evaluator from the current player's active perk as it stands at
            // construction time.
            CreatePerkEvaluator();
            Random = new FastRandom();
        }

        /// <summary>
        /// Each action is played before the next one is computed, so later choices see its effects;
        /// the loop stops at the first null and returns the game held by the TurnBuilder with all
        /// actions applied.
        /// </summary>
        public GameData ComputeTurn()
        {
            var action = ComputeNextAction();
            while (action != null)
            {
                TurnBuilder.PlayAction(action);
                action = ComputeNextAction();
            }

            return TurnBuilder.Game;
        }

        GameAction ComputeNextAction()
        {
            GameAction action;
            // With perk All, a fresh random perk and a new evaluator are picked on every call, so
            // different actions within one turn may try different perks.
            var perk = TurnBuilder.Game.PlayerStats[TurnBuilder.CurrentPlayer].ActivePerk;
            if (perk == ActivePerk.All)
            {
                perk = ChooseRandomPerk();
                CreatePerkEvaluator(perk);
            }

            // The None check also keeps the null evaluator left for None from being used. Power
            // must cover the perk's cost, and an evaluator returning null falls through to
            // ordinary play.
            if (perk != ActivePerk.None && TurnBuilder.Game.PlayerStats[TurnBuilder.CurrentPlayer].Power >= ActivePerkInfo.GetCost(perk))
            {
                action = _perkEvaluator.GetAction();
                if (action != null)
                {
                    return action;
                }
            }

            //find capture options
            UtilityHelper<GameAction> utilityHelper = new UtilityHelper<GameAction>(UtilityPolicy.Top1);

            //footsoldiers filling in easy to reach points
            foreach (var unit in TurnBuilder.GetUnitsThatCanMove().Where(u => !UnitInfo.GetUnitInfo(u.Type).CanCapture))
            {
                // A non-capturing unit standing on a capturable tile that some capturing unit
                // could reach this turn gets an action from the move evaluator, which is also
                // given the unit's own position; the first non-null action is returned.
                if (TurnBuilder.IsCapturable(unit.Position))
                {
                    foreach (var otherUnit in TurnBuilder.GetUnitsThatCanMove().Where(u => UnitInfo.GetUnitInfo(u.Type).CanCapture))
                    {
                        var moves = MovementLogic.CalculatePossibleMoves(TurnBuilder, otherUnit);
                        if (moves.Contains(unit.Position))
                        {
                            double dummy;
                            action = _moveUnitEvaluator.GetAction(unit, out dummy, unit.Position);
                            if (action != null)
                            {
                                return action;
                            }
                        }
                    }    
                }
            }

            //footsoldiers and everyone else getting bonus Barracks
            FindCaptureOptions(utilityHelper, TerrainType.Barracks);
            // The helper can only be empty here if no capturing unit reaches a capturable
            // barracks; since it is reused for cities and for the defence step, each later search
            // begins with no entries.
            if (utilityHelper.Count > 0)
            {
                return utilityHelper.BestItem;
            }
            
            //footsoldiers and everyone else getting bonus Cities
            FindCaptureOptions(utilityHelper, TerrainType.City);
            // Cities are only considered when no barracks capture was found.
            if (utilityHelper.Count > 0)
            {
                return utilityHelper.BestItem;
            }

            //defend Barracks with purchased units
            //defend Cities with footsoldiers
            if (_skillLevel != AiSkillLevel.Easy)
            {
                // Owned barracks are skipped when an enemy unit stands on them or when the
                // friendly unit there can no longer move; the rest are defended only if IsAtRisk
                // reports that an enemy could reach them.
                foreach (var pos in TurnBuilder.GetCapturablesByOwner(TurnBuilder.CurrentPlayer, TerrainType.Barracks))
                {
                    //find out if occupied
                    var unit = TurnBuilder.GetUnitByPosition(pos);
                    if (unit != null && unit.Owner != TurnBuilder.CurrentPlayer)
                    {
                        continue;
                    }
                    //find out if already taken care of
                    if (unit != null && !TurnBuilder.CanMoveUnit(unit.Id)) 
                    {
                        continue;
                    }
                    //check that there is an enemy unit that is close enough

                    if (IsAtRisk(pos))
                    {
                        //go buy a unit now
                        if (unit == null)
                        {
                            // Buying in place is tried first, with saving disallowed and the tile
                            // required to be empty; if nothing is bought, every movable unit that
                            // can reach the tile is scored for going there.
                            action = _buyUnitEvaluator.GetBuyAction(new List<MapPosition> { pos }, false, false);
                            if (action != null)
                            {
                                return action;
                            }
                            TryToMoveUnitToPosition(pos, utilityHelper);
                            if (utilityHelper.Count > 0)
                            {
                                return utilityHelper.BestItem;
                            }
                        }
                        else
                        {
                            //move the unit away if a unit can be bought in its place
                            var buyAction = _buyUnitEvaluator.GetBuyAction(new List<MapPosition> { pos }, true, true);
                            double dummy;
                            // The buy check assumes the tile will be vacated and allows saving; if
                            // it yields a purchase, the occupant takes its best general move,
                            // otherwise its action is computed for this same barracks position.
                            if (buyAction != null)
                            {
                                return _moveUnitEvaluator.GetAction(unit, out dummy);
                            }
                            return _moveUnitEvaluator.GetActionForPosition(unit, pos, true, out dummy);
                        }
                    }
                }

                // Cities use the same skip rules but are never bought into: an empty city at risk
                // gets the best reachable unit, an occupied one gets an action computed for its
                // own position.
                foreach (var pos in TurnBuilder.GetCapturablesByOwner(TurnBuilder.CurrentPlayer, TerrainType.City))
                {
                    //find out if occupied
                    var unit = TurnBuilder.GetUnitByPosition(pos);
                    if (unit != null && unit.Owner != TurnBuilder.CurrentPlayer)
                    {
                        continue;
                    }
                    //find out if already taken care of
                    if (unit != null && !TurnBuilder.CanMoveUnit(unit.Id))
                    {
                        continue;
                    }
                    //check that there is an enemy unit that is close enough

                    if (IsAtRisk(pos))
                    {
                        if (unit == null)
                        {
                            TryToMoveUnitToPosition(pos, utilityHelper);
                            if (utilityHelper.Count > 0)
                            {
                                return utilityHelper.BestItem;
                            }
                        }
                        else
                        {
                            double dummy;
                            return _moveUnitEvaluator.GetActionForPosition(unit, pos, true, out dummy);
                        }
                    }
                }

            }

            //eh, just get something easy
            var barracks = TurnBuilder.GetOwnedBarracks(TurnBuilder.CurrentPlayer);
            // Fallback purchase across all owned barracks, with saving allowed and occupied
            // barracks left out; null means nothing could be bought or the save entry was chosen.
            action = _buyUnitEvaluator.GetBuyAction(barracks, true, false);
            if (action != null)
            {
                return action;
            }

            //move footsoldiers
            foreach (var unit in TurnBuilder.GetUnitsThatCanMove().Where(u => !UnitInfo.GetUnitInfo(u.Type).CanCapture))
            {
                double dummy;
                // Each non-capturing unit is tried in turn, and the first one with a non-null move
                // supplies the action.
                var moveAction = _moveUnitEvaluator.GetAction(unit, out dummy);
                if (moveAction != null)
                {
                    return moveAction;
                }
            }

            //move others
            foreach (var unit in TurnBuilder.GetUnitsThatCanMove().Where(u => UnitInfo.GetUnitInfo(u.Type).CanCapture))
            {
                // Capturing units are moved only after every non-capturing unit returned null; if
                // they all return null too, the turn ends.
                double dummy;
                var moveAction = _moveUnitEvaluator.GetAction(unit, out dummy);
                if (moveAction != null)
                {
                    return moveAction;
                }
            }

            //end the turn
            return null;
        }

        /// <summary>
        /// Scores every movable unit that can reach pos by the utility of its action for that tile
        /// and adds it to the shared helper; callers read BestItem only when at least one entry was
        /// added.
        /// </summary>
        void TryToMoveUnitToPosition(MapPosition pos, UtilityHelper<GameAction> utilityHelper)
        {
            foreach (var unitToMove in TurnBuilder.GetUnitsThatCanMove())
            {
                var moves = MovementLogic.CalculatePossibleMoves(TurnBuilder, unitToMove);
                if (moves.Contains(pos))
                {
                    double currentUtility;
                    var action = _moveUnitEvaluator.GetActionForPosition(unitToMove, pos, true, out currentUtility);
                    if (action != null)
                    {
                        utilityHelper.AddItem(currentUtility, action);
                    }
                }
            }
        }

        /// <summary>
        /// A tile counts as at risk when any enemy unit, walls excluded, has it among its future
        /// potential moves; before MoveNumber 2 nothing is treated as threatened.
        /// </summary>
        bool IsAtRisk(MapPosition pos)
        {
            //don't worry about the first two moves
            if (TurnBuilder.Game.MoveNumber < 2)
            {
                return false;
            }

            //get all possible enemy moves to find if it is at risk
            var enemyUnits = TurnBuilder.GetEnemyUnits(includeWalls: false);
            foreach (var unit in enemyUnits)
            {
                var enemyMoves = MovementLogic.FindFuturePotentialMoves(TurnBuilder, unit);
                if (enemyMoves.Contains(pos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For every capturing unit that can move, adds each reachable capturable tile of the given
        /// terrain with its GetActionForPosition utility; entries from all units share one helper,
        /// so unit–tile pairs are compared across units.
        /// </summary>
        void FindCaptureOptions(UtilityHelper<GameAction> utilityHelper, TerrainType terrainType)
        {
            foreach (var unit in TurnBuilder.GetUnitsThatCanMove().Where(u => UnitInfo.GetUnitInfo(u.Type).CanCapture))
            {
                var moves = MovementLogic.CalculatePossibleMoves(TurnBuilder, unit);
                foreach (var pos in moves.Positions())
                {
                    if (TurnBuilder.IsCapturable(pos) && TurnBuilder.Game.Map[pos] == terrainType)
                    {
                        double currentUtility;
                        var action = _moveUnitEvaluator.GetActionForPosition(unit, pos, true, out currentUtility);
                        if (action != null)
                        {
                            utilityHelper.AddItem(currentUtility, action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used at construction; reads the current player's active perk and delegates to the
        /// overload below.
        /// </summary>
        private void CreatePerkEvaluator()
        {
            var perk = TurnBuilder.Game.PlayerStats[TurnBuilder.CurrentPlayer].ActivePerk;

            CreatePerkEvaluator(perk);
        }

        /// <summary>
        /// All and None both leave no evaluator; ComputeNextAction replaces All with a concrete
        /// perk before calling this. DoubleDamage maps to WeaponsFreePerkEvaluator.
        /// </summary>
        private void CreatePerkEvaluator(ActivePerk perk)
        {
            switch (perk)
            {
                case ActivePerk.All:
                case ActivePerk.None:
                    _perkEvaluator = null;
                    break;
                case ActivePerk.Charge:
                    _perkEvaluator = new ChargePerkEvaluator(this);
                    break;
                case ActivePerk.Heal:
                    _perkEvaluator = new HealPerkEvaluator(this);
                    break;
                case ActivePerk.Magnet:
                    _perkEvaluator = new MagnetPerkEvaluator(this);
                    break;
                case ActivePerk.DoubleDamage:
                    _perkEvaluator = new WeaponsFreePerkEvaluator(this);
                    break;
                case ActivePerk.DeepStrike:
                    _perkEvaluator = new DeepStrikePerkEvaluator(this);
                    break;
                case ActivePerk.Hover:
                    _perkEvaluator = new HoverPerkEvaluator(this);
                    break;
                case ActivePerk.AirStrike:
                    _perkEvaluator = new AirStrikeEvaluator(this);
                    break;
                default:
                    // A perk with no case is logged and the heal evaluator is used in its place.
                    Logger.Instance.LogUnexpected("AI couldn't find perk evaluator for " + TurnBuilder.Game.PlayerStats[TurnBuilder.CurrentPlayer].ActivePerk);
                    _perkEvaluator = new HealPerkEvaluator(this);
                    break;
            }
        }

        /// <summary>
        /// Thresholds on Next(100): below 15 gives Charge, 15–19 Heal, 20–34 Magnet, 35–49
        /// DoubleDamage, 50–64 DeepStrike, 65–79 Hover, 80 and up AirStrike; a roll of 42, for
        /// example, gives DoubleDamage. Heal has the narrowest band, five values.
        /// </summary>
        ActivePerk ChooseRandomPerk()
        {
            var rand = Random.Next(100);
            if (rand < 15)
            {
                return ActivePerk.Charge;
            }
            else if (rand < 20)
            {
                return ActivePerk.Heal;
            }
            else if (rand < 35)
            {
                return ActivePerk.Magnet;
            }
            else if (rand < 50)
            {
                return ActivePerk.DoubleDamage;
            }
            else if (rand < 65)
            {
                return ActivePerk.DeepStrike;
            }
            else if (rand < 80)
            {
                return ActivePerk.Hover;
            }

            return ActivePerk.AirStrike;
        }
    }
}

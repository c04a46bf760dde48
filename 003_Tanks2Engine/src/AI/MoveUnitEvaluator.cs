/*
 * Scores every destination a unit could move to and returns one MoveUnitAction, possibly with an
 * attack target, together with its utility. The constructor records, for each enemy unit, the
 * positions it could attack, and every later preservation score reuses those sets, so they
 * describe the board as it was at construction. For each destination, ComputeAction builds four
 * scores: expansion towards cities and barracks, destruction from the best attack there,
 * preservation against incoming damage, and blocking by edges, friendly units, water and
 * mountains. It blends them pairwise with the engine's "block", "preservation" and "aggression"
 * weights. Easy skill keeps the single highest score; other levels draw at random among the top
 * three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Actions;
using Tanks2Engine.Config;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;

namespace Tanks2Engine.AI
{
    public class MoveUnitEvaluator
    {
        private readonly TurnBuilder _turnBuilder;
        private readonly AiEngine _engine;
        /// <summary>
        /// Keyed by enemy unit id; each set holds the positions that enemy can attack after its own
        /// move, filled once by ComputeAttackMaps.
        /// </summary>
        private readonly Dictionary<Guid, MapPositionSet> _enemyAttackmap;
        private readonly AiSkillLevel _level;

        /// <summary>
        /// Supplies the integer passed to the constructor of each MoveUnitAction this evaluator
        /// creates.
        /// </summary>
        private readonly FastRandom _rand = new FastRandom();

        #region Init code

        public MoveUnitEvaluator(AiEngine engine, AiSkillLevel level)
        {
            _level = level;
            _engine = engine;
            _turnBuilder = engine.TurnBuilder;

            // Must run after _turnBuilder is assigned, because ComputeAttackMaps reads the enemy
            // units and map through it.
            _enemyAttackmap = ComputeAttackMaps();
        }

        #endregion

        public GameAction GetAction(Unit unit, out double utility)
        {
            return GetAction(unit, out utility, null);
        }

        /// <summary>
        /// Every position from CalculatePossibleMoves is scored with attacks allowed, except
        /// positionToAvoid. Only the unit's own square or squares it can occupy are kept. When
        /// nothing qualifies, the helper is empty, so the method returns null with utility 0.
        /// </summary>
        public GameAction GetAction(Unit unit, out double utility, MapPosition? positionToAvoid)
        {
            var distanceMaps = _turnBuilder.GetDistanceMaps(unit.Type);
            int unitRange = MovementLogic.GetMovementRange(unit, _turnBuilder, false);
            // Top1 returns the first maximum; Top3 samples among the three best in proportion to
            // squared utility, so a weaker move can still be picked.
            var utilityHelper = new UtilityHelper<MoveUnitAction>(_level == AiSkillLevel.Easy ? UtilityPolicy.Top1 : UtilityPolicy.Top3);

            foreach (var destination in MovementLogic.CalculatePossibleMoves(_turnBuilder, unit).Positions())
            {
                if (positionToAvoid.HasValue && positionToAvoid.Value == destination) continue;
                // The current square is accepted explicitly, so staying in place competes with
                // real moves.
                if (destination == unit.Position || _turnBuilder.CanOccupy(unit.Type, destination))
                {
                    double moveUtility;
                    var moveAction = ComputeAction(unit, destination, distanceMaps, unitRange, true, out moveUtility);
                    utilityHelper.AddItem(moveUtility, moveAction);
                }
            }

            // An empty candidate list is accepted only when a position was excluded; otherwise the
            // assertion reports it.
            Logger.Instance.Assert(positionToAvoid.HasValue || utilityHelper.Count > 0, "MoveUnitEvaluator - couldn't find any moves");
            
            utility = utilityHelper.BestUtility;
            return utilityHelper.BestItem;
        }

        /// <summary>
        /// Scores one given square instead of searching. If the unit can neither stay there nor
        /// occupy it, the method returns null with utility 0. With allowAttack false, destruction
        /// falls back to the "defendUtility" baseline and AttackTarget stays null.
        /// </summary>
        public GameAction GetActionForPosition(Unit unit, MapPosition pos, bool allowAttack, out double utility)
        {
            utility = 0;
            if (pos == unit.Position || _turnBuilder.CanOccupy(unit.Type, pos))
            {
                var distanceMaps = _turnBuilder.GetDistanceMaps(unit.Type);
                int unitRange = MovementLogic.GetMovementRange(unit, _turnBuilder, false);
                return ComputeAction(unit, pos, distanceMaps, unitRange, allowAttack, out utility);
            }
            return null;
        }

        /// <summary>
        /// Blending uses MixUtilities(a, b, w) = a·w + b·(1−w). For example, block 0.4, expansion
        /// 0.8 and a "block" weight of 0.25 give combat = 0.1 + 0.6 = 0.7. The safe and combat
        /// scores are mixed the same way by "aggression".
        /// </summary>
        private MoveUnitAction ComputeAction(Unit unit, MapPosition pos, Dictionary<MapPosition, Dictionary<MapPosition, int>> distanceMaps, 
            int unitRange, bool allowAttack, out double moveUtility)
        {
            var moveAction = new MoveUnitAction(_rand.NextInt()) {UnitId = unit.Id, Destination = pos};

            double capturableUtility = ComputeExpansionUtility(_turnBuilder, pos, distanceMaps, unitRange);
            // This call also sets moveAction.AttackTarget, and the preservation score on the next
            // line reads that target, so the two calls cannot be swapped.
            double destructionUtility = ComputDestructionUtility(unit, pos, moveAction, allowAttack);
            double preservationUtility = ComputePreservationUtility(unit, moveAction);
            double blockUtility = ComputeBlockUtility(unit.Id, moveAction);

            double combatUtility = UtilityUtils.MixUtilities(blockUtility, capturableUtility, _engine.Weights.GetWeight("block"));
            double safeUtility = UtilityUtils.MixUtilities(preservationUtility, destructionUtility, _engine.Weights.GetWeight("preservation"));
            moveUtility = UtilityUtils.MixUtilities(safeUtility, combatUtility, _engine.Weights.GetWeight("aggression"));

            return moveAction;
        }

        /// <summary>
        /// For each enemy, two fresh position sets are filled by CombatLogic. Only the attack set
        /// is kept; the move set exists because the call fills both.
        /// </summary>
        private Dictionary<Guid, MapPositionSet> ComputeAttackMaps()
        {
            var result = new Dictionary<Guid, MapPositionSet>();
            foreach (var enemy in _turnBuilder.GetEnemyUnits(false))
            {
                var movePositions = _turnBuilder.Game.Map.GetPositionSet();
                var attackPositions = _turnBuilder.Game.Map.GetPositionSet();

                CombatLogic.GetMovesAndAttackPositions(_turnBuilder, enemy, movePositions, attackPositions);
                result[enemy.Id] = attackPositions;
            }

            return result;
        }

        /// <summary>
        /// Starts at 0, and each feature found applies BoostUtility, which closes that fraction of
        /// the remaining gap to 1. Map-edge column and edge row add 0.1 each; a neighbour holding
        /// another unit with owner −1 or the current player adds 0.3. A neighbour without another
        /// unit adds 0.5 for water or 0.3 for mountains. A corner gives 0.1, then 0.1 + 0.9·0.1 =
        /// 0.19. Enemy neighbours add nothing.
        /// </summary>
        private double ComputeBlockUtility(Guid unitId, MoveUnitAction action)
        {
            double result = 0;
            if (action.Destination.X == 0 || action.Destination.X == _turnBuilder.Game.Map.Width-1)
            {
                result = UtilityUtils.BoostUtility(result, 0.1);
            }
            if (action.Destination.Y == 0 || action.Destination.Y == _turnBuilder.Game.Map.Height-1)
            {
                result = UtilityUtils.BoostUtility(result, 0.1);
            }

            foreach (var neighborPos in _turnBuilder.Game.Map.GetNeighbors(action.Destination, true))
            {
                var unit = _turnBuilder.GetUnitByPosition(neighborPos);
                if (unit != null && unit.Id != unitId)
                {
                    if (unit.Owner == -1 || unit.Owner == _turnBuilder.CurrentPlayer)
                    {
                        result = UtilityUtils.BoostUtility(result, 0.3);
                    }
                }
                else
                {
                    if (_turnBuilder.Game.Map[neighborPos] == TerrainType.Water)
                    {
                        result = UtilityUtils.BoostUtility(result, 0.5);
                    }
                    else if (_turnBuilder.Game.Map[neighborPos] == TerrainType.Mountains)
                    {
                        result = UtilityUtils.BoostUtility(result, 0.3);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counts the damage of the chosen attack, if any, and the retaliation of every enemy
        /// that can reach the destination; with neither, it returns falloff(0) = 1.
        /// </summary>
        private double ComputePreservationUtility(Unit unit, MoveUnitAction action)
        {
            // Holds the defenders of the planned attack, so the enemy loop below does not count
            // their retaliation a second time.
            var attackedUnits = new HashSet<Guid>();
            int incomingDamage = 0;
            int futureDamage = 0;
            if (action.AttackTarget != null)
            {
                var results = CombatLogic.GetCombatResults(_turnBuilder, unit, action.AttackTarget.Value);
                foreach (var result in results)
                {
                    // Walls and same-owner units caught in the attack add no incoming damage.
                    if (result.Defender.Type != UnitType.Wall && result.Defender.Owner != unit.Owner)
                    {
                        attackedUnits.Add(result.Defender.Id);
                        if (result.AttackerKilled)
                        {
                            // An attack the unit would not survive gets the lowest preservation
                            // score outright.
                            return 0;
                        }

                        incomingDamage += result.DamageToAttacker;
                        // A defender that survives and can still reach the destination is scored
                        // with its Hp lowered by the damage it just took, so its counterattack
                        // estimate reflects the weakened state.
                        if (!result.DefenderKilled && _enemyAttackmap[result.Defender.Id].Contains(action.Destination))
                        {
                            var defender = result.Defender.Clone();
                            defender.Hp -= result.DamageToDefender;
                            futureDamage += ComputeFutureDamage(defender, unit);
                        }
                    }
                }
            }

            foreach (var enemy in _turnBuilder.GetEnemyUnits(false))
            {
                if (!attackedUnits.Contains(enemy.Id) && _enemyAttackmap[enemy.Id].Contains(action.Destination))
                {
                    futureDamage += ComputeFutureDamage(enemy, unit);
                }
            }

            // Falloff is 1/(x+1). For example, incoming 2, future 4 and a "futureDamageWeight" of
            // 0.5 give 1/(2 + 2 + 1) = 0.2.
            return UtilityUtils.ComputeFalloff(incomingDamage + _engine.Weights.GetWeight("futureDamageWeight") * futureDamage);
        }

        /// <summary>
        /// Simulates one attack by attacker on defender and reads only the first result. A hit that
        /// sets Magnetized counts as a flat 5. Otherwise positive damage counts as itself, and
        /// everything else counts as 0.
        /// </summary>
        private int ComputeFutureDamage(Unit attacker, Unit defender)
        {
            var results = new List<CombatResult>();
            CombatLogic.HandleAttack(_turnBuilder, attacker, defender, results, false);
            if (results.Count > 0)
            {
                if (results[0].FlagsSetOnDefender.HasFlag(UnitFlags.Magnetized))
                {
                    return 5;
                }
                if (results[0].DamageToDefender > 0)
                {
                    return results[0].DamageToDefender;
                }
            }

            return 0;
        }

        /// <summary>
        /// The first candidate is "no attack", valued at the "defendUtility" weight. Top1 replaces
        /// it only on a strictly greater score, so an attack is chosen only when it beats that
        /// baseline. Damage is evaluated from a copy of the unit placed at pos.
        /// </summary>
        private double ComputDestructionUtility(Unit unit, MapPosition pos, MoveUnitAction action, bool allowAttack)
        {
            var utilityHelper = new UtilityHelper<MapPosition?>(UtilityPolicy.Top1);
            utilityHelper.AddItem(_engine.Weights.GetWeight("defendUtility"), null);
            
            if (allowAttack)
            {
                var attackablePositions = CombatLogic.GetPossibleAttackPositions(_turnBuilder.Game.Map, pos, unit.Type);
                var movedUnit = unit.Clone();
                movedUnit.Position = pos;
                var destructionPositions = CombatLogic.GetAttackPositionsThatDoDamage(_turnBuilder, attackablePositions, movedUnit);

                if (destructionPositions.Count > 0)
                {
                    foreach (var attackPosition in destructionPositions.Positions())
                    {
                        utilityHelper.AddItem(ComputeAttackUtility(movedUnit, attackPosition), attackPosition);
                    }
                }
            }

            // Stores the winning target on the action; null means the unit only moves.
            action.AttackTarget = utilityHelper.BestItem;

            return utilityHelper.BestUtility;
        }


        private double ComputeAttackUtility(Unit unit, MapPosition attackPosition)
        {
            var unitInfo = UnitInfo.GetUnitInfo(unit.Type);
            var attackType = unitInfo.AttackType;
            var combatResults = CombatLogic.GetCombatResults(_turnBuilder, unit, attackPosition);
            return ComputeCombatResultsUtility(_engine, unit.Owner, combatResults, attackType, _turnBuilder);
        }

        /// <summary>
        /// The total starts at 0.5 and each result adds its effect; the total is then squashed
        /// around 0.5. A positive total s gives 0.5 + 0.5·(1 − 1/(s+1)), so 1.5 becomes 0.8.
        /// Otherwise it gives 0.5 − 0.5·(1 − 1/(1−s)), so −1 becomes 0.25.
        /// </summary>
        public static double ComputeCombatResultsUtility(AiEngine engine, int player, IEnumerable<CombatResult> combatResults,
            AttackType attackType, TurnBuilder turnBuilder)
        {
            double allUtility = 0.5;

            foreach (var combatResult in combatResults)
            {
                double affectUtility;
                if (attackType == AttackType.Magnet)
                {
                    // A magnet effect is worth the defender's cost relative to a Scout. Any
                    // magnetized defender standing on barracks ends the evaluation at 1. This
                    // branch does not negate the score for own units.
                    affectUtility = (double)UnitInfo.GetUnitInfo(combatResult.Defender.Type).Cost / UnitInfo.GetUnitInfo(UnitType.Scout).Cost;

                    if (turnBuilder.Game.Map[combatResult.Defender.Position] == TerrainType.Barracks)
                    {
                        return 1;
                    }
                }
                else
                {
                    if (combatResult.DefenderKilled)
                    {
                        affectUtility = 1;
                    }
                    else
                    {
                        // An unkilled defender scores 1 − 1/(damage+1): 3 damage gives 0.75. If it
                        // is already below initial Hp, the boost by 0.5 raises this to 0.875.
                        affectUtility = 1 - UtilityUtils.ComputeFalloff(combatResult.DamageToDefender);
                        if (combatResult.Defender.Hp < GameConfig.Instance.InitialUnitHp)
                        {
                            affectUtility = UtilityUtils.BoostUtility(affectUtility, 0.5);
                        }
                    }
                    if (combatResult.Defender.Type == UnitType.Wall)
                    {
                        affectUtility *= engine.Weights.GetWeight("wallHate");
                    }
                    if (turnBuilder.IsCapturable(combatResult.Defender.Position))
                    {
                        affectUtility = UtilityUtils.BoostUtility(affectUtility, 0.5);
                    }
                    // Only the first capturable neighbour boosts the score, because the loop
                    // breaks after it.
                    foreach (var neighborPos in turnBuilder.Game.Map.GetNeighbors(combatResult.Defender.Position, false))
                    {
                        if (turnBuilder.IsCapturable(neighborPos))
                        {
                            affectUtility = UtilityUtils.BoostUtility(affectUtility, 0.4);
                            break;
                        }
                    }
                    if (combatResult.Defender.Owner == player)
                    {
                        // Hitting one's own units counts against the attack.
                        affectUtility = -affectUtility;
                    }
                }
                allUtility += affectUtility;
            }

            if (allUtility > 0)
            {
                return 0.5 + 0.5 * (1 - UtilityUtils.ComputeFalloff(allUtility));
            }

            return 0.5 - 0.5 * (1 - UtilityUtils.ComputeFalloff(-allUtility));
        }

        /// <summary>
        /// Standing on a city or barracks the current player has not captured scores the maximum 1;
        /// otherwise the score rewards closeness to capture targets.
        /// </summary>
        private double ComputeExpansionUtility(TurnBuilder turnBuilder, MapPosition unitPosition,
            Dictionary<MapPosition, Dictionary<MapPosition, int>> distanceMaps, int unitRange)
        {
            if (turnBuilder.IsCityOrBarracks(unitPosition) && !turnBuilder.Game.CapturedPositions[turnBuilder.CurrentPlayer].Contains(unitPosition))
            {
                return 1;
            }
            return ComputeMoveTowardsCaptureUtility(unitPosition, distanceMaps, unitRange);
        }

        /// <summary>
        /// While the current player owns no barracks, only barracks distance counts. Once it owns
        /// any, city and barracks scores are mixed, with the city score weighted by
        /// "cityVsBarracks".
        /// </summary>
        private double ComputeMoveTowardsCaptureUtility(MapPosition unitPosition, Dictionary<MapPosition, Dictionary<MapPosition, int>> distanceMaps, int unitRange)
        {
            var barracksUtility = ComputeAdvanceTowardsUtility(unitPosition, distanceMaps, TerrainType.Barracks, unitRange);

            if (_turnBuilder.GetCapturablesByOwner(_turnBuilder.CurrentPlayer, TerrainType.Barracks).Count == 0)
            {
                return barracksUtility;
            }
            var cityUtility = ComputeAdvanceTowardsUtility(unitPosition, distanceMaps, TerrainType.City, unitRange);
            return UtilityUtils.MixUtilities(cityUtility, barracksUtility, _engine.Weights.GetWeight("cityVsBarracks"));
        }

        /// <summary>
        /// Both the nearest target owned by OtherPlayer and the nearest free one of this terrain
        /// are scored, then mixed with the enemy score weighted by "enemyVsFree".
        /// </summary>
        private double ComputeAdvanceTowardsUtility(MapPosition unitPosition, Dictionary<MapPosition, Dictionary<MapPosition, int>> distanceMaps, TerrainType terrainType, int unitRange)
        {
            int distanceTowardsEnemy = ComputeMinDistanceTo(unitPosition, _turnBuilder.GetCapturablesByOwner(_turnBuilder.OtherPlayer, terrainType), distanceMaps);
            double enemyUtility = ComputeUtilityFromDistance(distanceTowardsEnemy, unitRange);

            int distanceTowardsFree = ComputeMinDistanceTo(unitPosition, _turnBuilder.GetFreeCapturables(terrainType), distanceMaps);
            double freeUtility = ComputeUtilityFromDistance(distanceTowardsFree, unitRange);
            
            return UtilityUtils.MixUtilities(enemyUtility, freeUtility, _engine.Weights.GetWeight("enemyVsFree"));
        }

        /// <summary>
        /// Distance is measured in moves of the unit's range, then falls off and is scaled. For
        /// example, distance 6 with range 3 gives 2, then 1/3, times "distanceToCaptureFalloff".
        /// </summary>
        private double ComputeUtilityFromDistance(int distanceTowardsEnemyBarracks, int unitRange)
        {
            double normalized = (double) distanceTowardsEnemyBarracks/unitRange;
            return _engine.Weights.GetWeight("distanceToCaptureFalloff")*UtilityUtils.ComputeFalloff(normalized);
        }

        private int ComputeMinDistanceTo(MapPosition unitPosition, IEnumerable<MapPosition> destPositions,
            Dictionary<MapPosition, Dictionary<MapPosition, int>> distanceMaps)
        {
            // Distance maps are keyed first by target, then by the position measured from. 99
            // stands for "no reachable target", which yields a low score.
            int distance = 99;
            foreach (var pos in destPositions)
            {
                Dictionary<MapPosition, int> actualPosMap;
                int dist;

                if (distanceMaps.TryGetValue(pos, out actualPosMap) && actualPosMap.TryGetValue(unitPosition, out dist))
                {
                    distance = Math.Min(distance, dist);
                }
            }
            return distance;
        }
    }

}

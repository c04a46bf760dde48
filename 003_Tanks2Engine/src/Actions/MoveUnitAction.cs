namespace Tanks2Engine.Actions
{
    using System;
    using System.Collections.Generic;
    using Tanks2Engine.Config;
    using Tanks2Engine.Game;
    using Tanks2Engine.Maps;
    using Tanks2Engine.Objectives;
    using Tanks2Engine.Units;
    using Tanks2Engine.Utilities;

    /// <summary>
    /// Moves a unit, captures the city or barracks it ends on (if it can capture; CaptureCities or
    /// CreateBases is earned), then attacks
    /// AttackTarget, or defends when there is none. Crits are rolled from Seed, so the move replays
    /// alike on both sides. The Get* queries describe the move before it is applied.
    /// </summary>
    public class MoveUnitAction : GameAction
    {
        public MoveUnitAction(int seed)
        {
            Seed = seed;
        }

        public Guid UnitId { get; set; }

        public MapPosition Destination { get; set; }

        public MapPosition? AttackTarget { get; set; }

        public int Seed { get; private set; }

        /// <summary>
        /// The killer gets power and a share of the unit's cost (a flat sum for a wall); the owner of
        /// the lost unit gets power for the loss.
        /// </summary>
        public static Earnings ComputeEarningsOnKill(int killerPlayer, TurnBuilder turnBuilder, Unit killed)
        {
            var config = GameConfig.Instance;
            var earnings = new Earnings();
            if (killed.Type == UnitType.Wall)
            {
                earnings.Money[killerPlayer] += config.KillWallMoney;
                earnings.Power[killerPlayer] += config.PowerForDestroyingAWall;
                return earnings;
            }

            float share = killerPlayer == turnBuilder.CurrentPlayer ? config.AttackerKillMoney : config.DefenderKillMoney;
            earnings.Money[killerPlayer] += (int)(share * UnitInfo.GetUnitInfo(killed.Type).Cost);
            earnings.Power[killerPlayer] += config.PowerForDestroyingUnit;
            if (killed.Owner >= 0)
            {
                earnings.Power[killed.Owner] += config.PowerForLosingAUnit;
            }

            return earnings;
        }

        public UnitType GetUnitType(TurnBuilder turnBuilder)
        {
            return turnBuilder.GetUnitById(UnitId).Type;
        }

        public AttackType GetAttackType(TurnBuilder turnBuilder)
        {
            return UnitInfo.GetUnitInfo(GetUnitType(turnBuilder)).AttackType;
        }

        /// <summary>
        /// Null when the move captures nothing.
        /// </summary>
        public CaptureResult GetCapturedType(TurnBuilder turnBuilder)
        {
            if (!UnitInfo.GetUnitInfo(GetUnitType(turnBuilder)).CanCapture || !turnBuilder.IsCapturable(Destination))
                return null;

            return new CaptureResult
            {
                TerrainType = turnBuilder.Game.Map[Destination],
                PowerEarned = GameConfig.Instance.PowerForCapturing
            };
        }

        /// <summary>
        /// The attack as made from Destination; empty when there is no target.
        /// </summary>
        public IEnumerable<CombatResult> GetCombatResults(TurnBuilder turnBuilder)
        {
            if (!AttackTarget.HasValue)
                return new List<CombatResult>();

            var attacker = turnBuilder.GetUnitById(UnitId).Clone();
            attacker.Position = Destination;
            return CombatLogic.GetCombatResults(turnBuilder, attacker, AttackTarget.Value, new FastRandom(Seed));
        }

        protected override void Apply(TurnBuilder turnBuilder)
        {
            var unit = turnBuilder.GetUnitById(UnitId);
            var capture = GetCapturedType(turnBuilder);
            var results = GetCombatResults(turnBuilder);

            unit.Position = Destination;
            if (capture != null)
            {
                turnBuilder.Game.CapturedPositions[turnBuilder.OtherPlayer].Remove(Destination);
                turnBuilder.Game.CapturedPositions[turnBuilder.CurrentPlayer].Add(Destination);
                turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer].Power += capture.PowerEarned;
                turnBuilder.Game.TriggerGameObjective(turnBuilder.CurrentPlayer, capture.TerrainType == TerrainType.City ? GameObjective.CaptureCities : GameObjective.CreateBases);
            }

            if (AttackTarget.HasValue)
                ApplyCombatResults(turnBuilder, unit, results);
            else
                unit.Flags |= UnitFlags.Defending;
        }
    }
}

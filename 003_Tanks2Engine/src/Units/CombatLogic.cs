using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;


using Tanks2Engine.Maps;
using Tanks2Engine.Utilities;
using Tanks2Engine.Actions;
using Tanks2Engine.Perks;
using Tanks2Engine.Config;
using Tanks2Engine.Game;

namespace Tanks2Engine.Units
{
    /// <summary>
    /// Stateless rules for what a unit can hit and what an attack, heal, magnet or air strike does.
    /// Results are returned as CombatResult lists and nothing here changes game state.
    /// </summary>
    public static class CombatLogic
    {
        /// <summary>
        /// Defense bonus per terrain type, indexed by the integer value of TerrainType. It is built
        /// on first use by GetTerrainDefense.
        /// </summary>
        private static int[] _terrainDefense;

        /// <summary>
        /// Calculates all possible moves and attack positions for the unit, but doesn't mask out duplicate attack positions for a given move.
        /// This is wasteful in terms of information generated, but saves time by not calling CalculatePossibleMoves twice.
        /// </summary>
        /// <param name="turnBuilder">Recorder for actions taken in a single turn</param>
        /// <param name="unit">Unit to evaluate</param>
        /// <param name="moves">Output list of moves that can be performed</param>
        /// <param name="attackPositions">Output list of possible attack positions from the given possible move</param>
        public static void GetMovesAndAttackPositions(TurnBuilder turnBuilder, Unit unit, MapPositionSet moves, MapPositionSet attackPositions)
        {
            // Attack positions are gathered from every reachable tile, including the start tile,
            // and pooled into one set. The caller cannot tell which move a given attack position
            // came from.
            moves.UnionWith(MovementLogic.CalculatePossibleMoves(turnBuilder, unit));
            foreach (var move in moves.Positions())
            {
                AddPossibleAttackPositions(turnBuilder.Game.Map, move, unit.Type, attackPositions);
            }
        }

        public static MapPositionSet GetPossibleAttackPositions(Map map, MapPosition unitPosition, UnitType unitType)
        {
            var positions = map.GetPositionSet();

            AddPossibleAttackPositions(map, unitPosition, unitType, positions);

            return positions;
        }

        /// <summary>
        /// Adds the tiles a unit of this type could aim at while standing on unitPosition. Range-0
        /// units only add their own tile, and every other type is clipped to the map by ApplyAoE.
        /// </summary>
        private static void AddPossibleAttackPositions(Map map, MapPosition unitPosition, UnitType unitType, MapPositionSet positions)
        {
            UnitInfo unitInfo = UnitInfo.GetUnitInfo(unitType);

            // units without attack range only cover their own position
            if (unitInfo.AttackRange == 0)
                positions.Add(unitPosition);
            else if (unitType == UnitType.Javelin)
                AoEUtilities.ApplyAoE(UnitInfo.JavelinPattern, unitPosition, map.Width, map.Height, positions);
            else if (unitType == UnitType.ThunderArtillery)
                AoEUtilities.ApplyAoE(UnitInfo.ArtilleryPattern, unitPosition, map.Width, map.Height, positions);
            else if (unitType == UnitType.MDV)
                AoEUtilities.ApplyAoE(UnitInfo.MDVPattern, unitPosition, map.Width, map.Height, positions);
            else
                AoEUtilities.ApplyAoE(UnitInfo.MeleeAttackRange, unitPosition, map.Width, map.Height, positions);
        }

        /// <summary>
        /// Given a list of potential attack positions, filter out all attack positions that don't also damage something,
        /// and return that filtered list.
        /// </summary>
        /// <param name="turnBuilder">The current game state</param>
        /// <param name="possibleAttacks">List of attack positions to consider</param>
        /// <param name="unit">Currently selected unit. Targeted unit cannot be the same as the selected one</param>
        /// <returns>Positions pruned of all that have no targets</returns>
        public static MapPositionSet GetAttackPositionsThatDoDamage(TurnBuilder turnBuilder, MapPositionSet possibleAttacks, Unit unit)
        {
            var type = unit.Type;
            var unitInfo = UnitInfo.GetUnitInfo(type);
            MapPositionSet ret = turnBuilder.Game.Map.GetPositionSet();

            // Splash types pass the aim test when any tile of their splash covers a valid target,
            // not only the aimed tile.
            var attackAtMin1 = UnitInfo.HasAoE(type);

            // step 1: get all units that can be attacked/healed
            MapPositionSet canDamage = turnBuilder.Game.Map.GetPositionSet();
            foreach (var enemy in turnBuilder.Game.Units)
            {
                // healers not allowed to heal for 0
                if (unitInfo.AttackType == AttackType.Heal)
                {
                    // A heal target must belong to the current player and be below full health, so
                    // a heal never restores 0 HP.
                    if (enemy.Owner == turnBuilder.CurrentPlayer && enemy.Hp < GameConfig.Instance.InitialUnitHp)
                        canDamage.Add(enemy.Position);
                }
                // magnets not allowed to magnet for 0
                else if (unitInfo.AttackType == AttackType.Magnet)
                {
                    // 1 - CurrentPlayer assumes exactly two players numbered 0 and 1. Neutral
                    // units (owner -1) are never magnet targets.
                    if (enemy.Owner == 1 - turnBuilder.CurrentPlayer)
                        canDamage.Add(enemy.Position);
                }
                // everyone else not allowed to attack for 0
                else if (enemy.Owner != turnBuilder.CurrentPlayer)
                {
                    // Units whose base attack against this enemy type is 0 are left out, so an
                    // aimed attack always does damage. Neutral units count here as enemies.
                    if (UnitInfo.GetBaseAttack(unit.Type, enemy.Type) > 0)
                        canDamage.Add(enemy.Position);
                }
            }

            // step 2: evaluate all potential attack positions, eliminate those that don't hit something
            foreach (var attackPos in possibleAttacks.Positions())
            {
                bool attackHappened = false;

                // no splash, so aim with just the top dog
                if (!attackAtMin1)
                    attackHappened = canDamage.Contains(attackPos);
                // splash, so aim for a set of splash targets
                else
                {
                    // The splash shape can depend on the offset from attacker to aim point, so the
                    // offset is taken from the unit's current position.
                    var moveDifference = new MapPosition(attackPos.X - unit.Position.X, attackPos.Y - unit.Position.Y);
                    var testLocations = UnitInfo.GetAttackAoE(type, moveDifference.X, moveDifference.Y);
                    foreach (var testLocation in AoEUtilities.ApplyAoE(testLocations, attackPos, turnBuilder.Game.Map.Width, turnBuilder.Game.Map.Height).Positions())
                    {
                        // Stops at the first covered target, since one is enough to keep this aim
                        // point.
                        attackHappened = canDamage.Contains(testLocation);
                        if (attackHappened)
                            break;
                    }
                }

                // worked!
                if (attackHappened)
                    ret.Add(attackPos);
            }

            return ret;
        }

        /// <summary>
        /// Every unit under the strike pattern takes the fixed configured damage, including the
        /// current player's own units. Terrain, perks and crits are ignored, and there is no return
        /// fire.
        /// </summary>
        public static List<CombatResult> GetAirStrikeResults(TurnBuilder turnBuilder, MapPosition attackTarget)
        {
            List<CombatResult> ret = new List<CombatResult>();

            string[] airStrike = UnitInfo.AirStrikePattern;
            foreach (var tile in AoEUtilities.ApplyAoE(airStrike, attackTarget, turnBuilder.Game.Map.Width, turnBuilder.Game.Map.Height).Positions())
            {
                var unit = turnBuilder.GetUnitByPosition(tile);
                if (unit != null)
                {
                    int damageToDefender = GameConfig.Instance.AirStrikeDamage;
                    CombatResult result = new CombatResult
                    {
                        AttackerKilled = false,
                        DamageToAttacker = 0,
                        DamageToDefender = damageToDefender,
                        Defender = unit,
                        IsCriticalAttack = false,
                    };

                    // Kill earnings go to the current player, whoever owned the struck unit.
                    if (damageToDefender >= unit.Hp)
                    {
                        result.DefenderKilled = true;
                        result.EarningsOnDefender = MoveUnitAction.ComputeEarningsOnKill(turnBuilder.CurrentPlayer, turnBuilder, unit);
                    }

                    ret.Add(result);
                }
            }

            return ret;
        }

        public static MapPositionSet GetAirStrikeAttackPositions(TurnBuilder turnBuilder, MapPosition attackTarget)
        {
            return GetAttackPositions(turnBuilder, UnitInfo.AirStrikePattern, attackTarget);
        }

        /// <summary>
        /// Determine what tiles the attack will touch
        /// </summary>
        /// <param name="attackerType">Type of attacker, so we can tell if they are melee or ranged</param>
        /// <param name="attackerPos">Position of the attacker</param>
        /// <param name="attackTarget">Tile that the attack is aimed at</param>
        /// <returns>List of positions affected by the attack</returns>
        public static MapPositionSet GetAttackPositions(TurnBuilder turnBuilder, UnitType attackerType, MapPosition attackerPos, MapPosition attackTarget)
        {
            // A null pattern means a single-tile attack, which the private overload handles.
            string[] attackAoEPattern = UnitInfo.GetAttackAoE(attackerType, attackTarget.X - attackerPos.X, attackTarget.Y - attackerPos.Y);
            return GetAttackPositions(turnBuilder, attackAoEPattern, attackTarget);
        }

        /// <summary>
        /// Determine what tiles the attack will touch
        /// </summary>
        /// <param name="aoEPattern">Area pattern of the attack, or null for a single tile</param>
        /// <param name="attackTarget">Tile that the attack is aimed at</param>
        /// <returns>List of positions affected by the attack</returns>
        private static MapPositionSet GetAttackPositions(TurnBuilder turnBuilder, string[] aoEPattern, MapPosition attackTarget)
        {
            if (aoEPattern != null)
                return AoEUtilities.ApplyAoE(aoEPattern, attackTarget, turnBuilder.Game.Map.Width, turnBuilder.Game.Map.Height);

            var single = turnBuilder.Game.Map.GetPositionSet();
            single.Add(attackTarget);
            return single;
        }

        /// <summary>
        /// Simulate an attack to compute health on defender, and, if close enough, the attacker
        /// </summary>
        /// <param name="attacker">Unit to do the attack</param>
        /// <param name="attackTarget">Target of the attack</param>
        /// <returns>Results for every unit affected by the attack</returns>
        public static List<CombatResult> GetCombatResults(TurnBuilder turnBuilder, Unit attacker, MapPosition attackTarget, FastRandom rand = null)
        {
            List<CombatResult> ret = new List<CombatResult>();

            string[] aoEPattern = UnitInfo.GetAttackAoE(attacker.Type, attackTarget.X - attacker.Position.X, attackTarget.Y - attacker.Position.Y);

            // Crit chance is in percent. With the Critical or All perk it doubles, for example 10
            // becomes 20, so rand.Next(100) < 20 hits 20% of the time.
            int critialHitChanceMultiplier
                = turnBuilder.Game.PlayerStats[attacker.Owner].PassivePerk == PassivePerk.Critical
                || turnBuilder.Game.PlayerStats[attacker.Owner].PassivePerk == PassivePerk.All
                ? 2
                : 1;

            // With a null rand no crit is rolled, which gives repeatable previews.
            bool isCriticalHit = rand != null
                ? rand.Next(100) < GameConfig.Instance.CriticalHitChance * critialHitChanceMultiplier
                : false;

            // One crit roll is shared by every unit hit by this attack.
            if (aoEPattern == null)
            {
                // single target, no AoE
                Unit defender = turnBuilder.GetUnitByPosition(attackTarget);
                HandleAttack(turnBuilder, attacker, defender, ret, isCriticalHit, rand);
            }
            else
            {
                // attack is multiple targets (or indicator for move only attack)
                foreach (var loc in AoEUtilities.ApplyAoE(aoEPattern, attackTarget, turnBuilder.Game.Map.Width, turnBuilder.Game.Map.Height).Positions())
                {
                    HandleAttack(turnBuilder, attacker, turnBuilder.GetUnitByPosition(loc), ret, isCriticalHit, rand);
                }
            }

            return ret;
        }

        /// <summary>
        /// Handle a single attack within the AoE attack of a unit
        /// </summary>
        /// <param name="turnBuilder">Current state of the game turn saved to a TurnBuilder object.</param>
        /// <param name="attacker">Attacker unit.</param>
        /// <param name="defender">Unit to be attacked.</param>
        /// <param name="results">Collection of combat results</param>
        public static void HandleAttack(TurnBuilder turnBuilder, Unit attacker, Unit defender, List<CombatResult> results, bool isCriticalHit, FastRandom rand = null)
        {
            // Empty tiles and the attacker's own tile inside a splash are skipped silently.
            if (defender == null || defender.Id == attacker.Id)
                return;

            UnitInfo attackerUnitInfo = UnitInfo.GetUnitInfo(attacker.Type);
            UnitInfo defenderUnitInfo = UnitInfo.GetUnitInfo(defender.Type);

            var attackerPerk = turnBuilder.Game.PlayerStats[attacker.Owner].PassivePerk;
            // Neutral units (owner -1) have no player stats, so they get no perk.
            PassivePerk defenderPerk = defender.Owner == -1 ? PassivePerk.None : turnBuilder.Game.PlayerStats[defender.Owner].PassivePerk;
            // This multiplier is for the defender's return-fire crit roll, not the attacker's.
            int critialHitChanceMultiplier
                = defenderPerk == PassivePerk.Critical
                || defenderPerk == PassivePerk.All
                ? 2
                : 1;

            CombatResult result = null;

            float damageMultiplier = isCriticalHit ? GameConfig.Instance.CriticalHitMultiplier : 1;
            // DoubleDamage only applies on the owner's own turn and stacks with a crit multiplier.
            if (attacker.Owner == turnBuilder.CurrentPlayer && turnBuilder.ActivePerkInEffect == ActivePerk.DoubleDamage)
                damageMultiplier = damageMultiplier * 2;

            if (attackerUnitInfo.AttackType == AttackType.Heal)
            {
                // Only neutral units are refused; a heal from a splash may still land on an enemy.
                if (defender.Owner != -1)
                {
                    int healBonus = GameConfig.Instance.MedicHealHp;

                    // reduce if low health
                    if (attacker.Hp < 4)
                        healBonus = 1;
                    else if (attacker.Hp < 8)
                        healBonus = 3;
                    // Healing is capped at missing HP. For example, healBonus 3 with a crit of 2
                    // gives 6, but a unit at max-2 only gets 2. The value is stored negative as
                    // damage.
                    int healAmount = Math.Min((int)(healBonus * damageMultiplier), GameConfig.Instance.InitialUnitHp - defender.Hp);

                    result = new CombatResult
                    {
                        AttackerKilled = false,
                        DamageToAttacker = 0,
                        DamageToDefender = -healAmount,
                        Defender = defender,
                        IsCriticalAttack = isCriticalHit,
                        DefenderAttackType = UnitInfo.GetUnitInfo(defender.Type).AttackType
                    };
                }
            }
            else if (attackerUnitInfo.AttackType == AttackType.Magnet)
            {
                // Magnet only tags the opposing player's units and deals no damage.
                if (defender.Owner == 1 - attacker.Owner)
                {
                    result = new CombatResult
                    {
                        AttackerKilled = false,
                        DamageToAttacker = 0,
                        FlagsSetOnDefender = UnitFlags.Magnetized,
                        DamageToDefender = 0,
                        Defender = defender,
                        IsCriticalAttack = false,
                        DefenderAttackType = UnitInfo.GetUnitInfo(defender.Type).AttackType
                    };
                }
            }
            else if (UnitInfo.CanAttack(attacker.Type, defender.Type))
            {
                var damageToDefender = ComputeDamage(turnBuilder, attacker, attackerPerk, defender, defenderPerk, damageMultiplier);
                result = new CombatResult
                {
                    AttackerKilled = false,
                    DamageToAttacker = 0,
                    DamageToDefender = damageToDefender,
                    Defender = defender,
                    IsCriticalAttack = isCriticalHit,
                    DefenderAttackType = UnitInfo.GetUnitInfo(defender.Type).AttackType
                };

                // A kill prevents any return fire.
                if (damageToDefender >= defender.Hp)
                {
                    result.DefenderKilled = true;
                    result.EarningsOnDefender = MoveUnitAction.ComputeEarningsOnKill(attacker.Owner, turnBuilder, defender);
                }
                // melee returns fire
                else if (UnitInfo.CanAttack(defender.Type, attacker.Type)
                    && attackerUnitInfo.AttackType == AttackType.Normal 
                    && defenderUnitInfo.AttackType == AttackType.Normal)
                {
                    // Return fire only happens if the defender is not magnetized and its own
                    // attack area, taken from its current tile, covers the attacker.
                    if (!defender.Flags.HasFlag(UnitFlags.Magnetized)
                        && GetPossibleAttackPositions(turnBuilder.Game.Map, defender.Position, defender.Type).Contains(attacker.Position))
                    {
                        // Return damage is scaled by the defender's remaining HP, so the clone has
                        // this attack's damage taken off. The real defender is not changed.
                        var defenderAfterAttack = defender.Clone();
                        defenderAfterAttack.Hp -= damageToDefender;

                        // The return strike rolls its own crit and ignores DoubleDamage, which
                        // only applies to the attacker's strike.
                        isCriticalHit = rand != null
                            ? rand.Next(100) < GameConfig.Instance.CriticalHitChance * critialHitChanceMultiplier
                            : false;

                        damageMultiplier = isCriticalHit ? GameConfig.Instance.CriticalHitMultiplier : 1;
                        var damageToAttacker = ComputeDamage(turnBuilder, defenderAfterAttack, defenderPerk, attacker, attackerPerk, damageMultiplier);
                        result.DamageToAttacker = damageToAttacker;
                        result.IsCriticalAttackBack = isCriticalHit;

                        if (damageToAttacker >= attacker.Hp)
                        {
                            result.AttackerKilled = true;
                            result.EarningsOnAttacker = MoveUnitAction.ComputeEarningsOnKill(defender.Owner, turnBuilder, attacker);
                        }
                    }
                }
            }

            if (result != null)
                results.Add(result);
        }

        /// <summary>
        /// Flat damage from type matchup, perks, multiplier, attacker health, terrain and defending
        /// stance. A return of 0 only happens when the scaled base is under 0.1. Otherwise the
        /// result is clamped to [1, defender.Hp]. Example: base 5, Berserk 6, crit x2 gives 12, hp
        /// 6 gives 7.2, forest -2 gives 5.2, truncated to 5.
        /// </summary>
        public static int ComputeDamage(TurnBuilder turnBuilder, Unit attacker, PassivePerk attackerPerk, Unit defender, PassivePerk defenderPerk, float damageMultiplier)
        {
            UnitInfo attackerInfo = UnitInfo.GetUnitInfo(attacker.Type);
            float baseDamage = UnitInfo.GetBaseAttack(attacker.Type, defender.Type);

            if (attackerInfo.AttackType == AttackType.Normal)
            {
                if (attackerPerk == PassivePerk.Berserk || attackerPerk == PassivePerk.All)
                    baseDamage++;

                if (defenderPerk == PassivePerk.Shield || defenderPerk == PassivePerk.All)
                    baseDamage--;
            }

            // critical
            baseDamage *= damageMultiplier;
            // Checked before the minimum-1 clamp, so a matchup with no damage stays 0 instead of
            // becoming 1.
            if (baseDamage < 0.1)
                return 0;

            // Damage from attacker at low health
            if (attacker.Hp < 4)
                baseDamage *= 0.3f;
            else if (attacker.Hp < 8)
                baseDamage *= 0.6f;

            // Defense from terrain
            baseDamage -= GetTerrainDefense(defender.Type, turnBuilder.Game.Map[defender.Position.X, defender.Position.Y]);

            if (defender.Flags.HasFlag(UnitFlags.Defending))
                baseDamage--;

            // A successful hit always does at least 1, and it can never exceed the health of a unit.
            if (baseDamage < 1)
                baseDamage = 1;
            if (baseDamage > defender.Hp)
                baseDamage = defender.Hp;

            // Truncates toward zero after clamping, for example 4.8 becomes 4.
            return (int)baseDamage;
        }

        /// <summary>
        /// Precompute what defensive bonuses a terrain type grants a defender
        /// </summary>
        /// <param name="unitType">Unit type currently defending</param>
        /// <param name="terrainType">Current terrain type at location</param>
        /// <returns>Additional defense the unit gets from the terrain</returns>
        public static int GetTerrainDefense(UnitType unitType, TerrainType terrainType)
        {
            if (_terrainDefense == null)
            {
                // indexed by terrain type
                _terrainDefense = new int[] { 1, 0, 0, 2, 0, 0, 1, 1, 0 };
            }

            var unitInfo = UnitInfo.GetUnitInfo(unitType);
            // Flying units never get terrain cover.
            if (unitInfo.MoveType == UnitMoveType.Flying)
                return 0;
            return _terrainDefense[(int)terrainType];
        }
    } // class CombatLogic

    /// <summary>
    /// Outcome of one unit's involvement in an attack. A negative DamageToDefender means healing.
    /// Earnings fields are only set when the matching unit dies.
    /// </summary>
    public class CombatResult
    {
        public CombatResult()
        {
        }

        public Unit Defender { get; set; }

        public int DamageToDefender { get; set; }

        public UnitFlags FlagsSetOnDefender { get; set; }

        public bool DefenderKilled { get; set; }

        public int DamageToAttacker { get; set; }

        public AttackType DefenderAttackType { get; set; }

        public bool AttackerKilled { get; set; }

        public bool IsCriticalAttack { get; set; }

        public bool IsCriticalAttackBack { get; set; }

        public Earnings EarningsOnAttacker { get; set; }

        public Earnings EarningsOnDefender { get; set; }
    }

    public class Earnings
    {
        /// <summary>
        /// One slot per player, indexed by owner 0 or 1.
        /// </summary>
        public int[] Power = new int[2];
        public int[] Money = new int[2];
    }
}

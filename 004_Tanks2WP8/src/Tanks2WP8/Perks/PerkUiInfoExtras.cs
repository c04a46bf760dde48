/*
 * Holds the per-category detail attached to PerkUiInfo.Extras: an empty base type, one subclass
 * with a unit's stats and matchups, and one with an active perk's power cost, each filled in by
 * the matching GetPerkUiInfo overload.
 */
using System.Collections.Generic;
using Tanks2Engine.Units;

namespace Tanks2WP8.Perks
{
    public class PerkUiInfoExtras { }

    public class UnitUiInfoExtras : PerkUiInfoExtras
    {
        public int Cost { get; set; }
        public UnitMoveType MoveType { get; set; }
        public int MoveRange { get; set; }
        public int MaxCount { get; set; }
        public AttackType AttackType { get; set; }
        public int AttackRange { get; set; }
        public bool CanCapture { get; set; }
        public bool HasAOE { get; set; }
        public bool TargetsAir { get; set; }
        public bool TargetsGround { get; set; }
        public List<UnitType> StrongAgainst { get; set; }
        public List<UnitType> WeakAgainst { get; set; }

        /// <summary>
        /// Lets UI code get back to the unit a record describes.
        /// </summary>
        public UnitType UnitType { get; set; }
    }

    public class ActivePerkUiInfoExtras : PerkUiInfoExtras
    {
        public int PowerCost { get; set; }
    }
}

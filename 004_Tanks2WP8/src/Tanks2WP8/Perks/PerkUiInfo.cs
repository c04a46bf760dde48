/*
 * Builds the display records shown for unlockable items: units, active perks and passive perks.
 * Each of the three GetPerkUiInfo overloads fills in a name, category, small and large sprite,
 * unlock level and locked flag, then a switch adds a hard-coded description. The locked flag
 * compares the item's unlock level with the level derived from the current XP in
 * EarnableManager.Instance, so a record shows progress at the moment it is built and is not
 * refreshed afterwards. GetAllPerks calls the overloads in a fixed order to produce the full
 * catalogue, leaving out the All entries.
 */
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Earnables;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;

namespace Tanks2WP8.Perks
{
    /// <summary>
    /// The properties declared here have private setters, so their values are set only by the
    /// static factory methods below; Name, Sprite, Description and Locked are set through UiInfo.
    /// </summary>
    public class PerkUiInfo : UiInfo
    {
        public PerkUiInfo() { }

        /// <summary>
        /// Category that separates units, heroes, active perks and passive perks; it also tells
        /// which concrete Extras type, if any, is attached.
        /// </summary>
        public PerkType Type { get; private set; }

        /// <summary>
        /// Larger artwork for the same item: for perks it is the "_unlock" variant of the small
        /// sprite, for units the Unlock UI mode instead of Outline.
        /// </summary>
        public Sprite LargeSprite { get; private set; }

        /// <summary>
        /// Player level at which the item becomes available, taken from LevelInfo; Locked is worked
        /// out from the same value.
        /// </summary>
        public int UnlockLevel { get; private set; }

        /// <summary>
        /// The subtype depends on Type: UnitUiInfoExtras for Unit and Hero records,
        /// ActivePerkUiInfoExtras for Active records, and null for Passive records, so callers must
        /// check before casting.
        /// </summary>
        public PerkUiInfoExtras Extras { get; private set; }

        /// <param name="unitType"></param>
        /// <returns></returns>
        public static PerkUiInfo GetPerkUiInfo(UnitType unitType)
        {
            // Locked uses a strict comparison: with an unlock level of 5 the item is locked at
            // player level 4 and unlocked from level 5 on. Air and ground targeting are found by
            // asking whether this unit can attack a Medic (described below as a flying ship) and a
            // Scout, used as sample targets.
            PerkUiInfo info = new PerkUiInfo
            {
                Name = UnitInfo.GetUnitInfo(unitType).Name,
                Type = PerkType.Unit,
                Sprite = UnitUI.GetUI(unitType, UnitUIMode.Outline, true).Sprite,
                LargeSprite = UnitUI.GetUI(unitType, UnitUIMode.Unlock, true).Sprite,
                UnlockLevel = LevelInfo.GetLevelUnlocked(unitType),
                Locked = LevelInfo.GetLevelUnlocked(unitType) > LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp),
                Extras = new UnitUiInfoExtras
                {
                    AttackRange = UnitInfo.GetUnitInfo(unitType).AttackRange,
                    AttackType = UnitInfo.GetUnitInfo(unitType).AttackType,
                    CanCapture = UnitInfo.GetUnitInfo(unitType).CanCapture,
                    Cost = UnitInfo.GetUnitInfo(unitType).Cost,
                    HasAOE = UnitInfo.HasAoE(unitType),
                    MaxCount = UnitInfo.GetUnitInfo(unitType).MaxCount,
                    MoveRange = UnitInfo.GetUnitInfo(unitType).MoveRange,
                    MoveType = UnitInfo.GetUnitInfo(unitType).MoveType,
                    StrongAgainst = UnitInfo.GetStrongestAgainst(unitType),
                    TargetsAir = UnitInfo.CanAttack(unitType, UnitType.Medic),
                    TargetsGround = UnitInfo.CanAttack(unitType, UnitType.Scout),
                    WeakAgainst = UnitInfo.GetWeakestAgainst(unitType),
                    UnitType = unitType
                }
            };

            // Type starts as Unit, and only the listed hero units switch it to Hero; a unit type
            // missing from this switch keeps Unit and gets no description.
            switch (unitType)
            {
                // All is a grouping entry rather than a playable unit, but it is still
                // marked Hero here.
                case UnitType.All:
                    info.Type = PerkType.Hero;
                    info.Description = "All heroes.";
                    break;
                case UnitType.Scout:
                    info.Description = "Fast scout unit. Can capture.";
                    break;
                case UnitType.Tank:
                    info.Description = "Basic assault vehicle.";
                    break;
                case UnitType.ThunderArtillery:
                    info.Description = "Area of effect artillery.";
                    break;
                case UnitType.Javelin:
                    info.Description = "Powerful single-shot artillery.";
                    break;
                case UnitType.FlakCannon:
                    info.Description = "General-purpose anti-air.";
                    break;
                case UnitType.Bomber:
                    info.Description = "Heavy area of effect bomber.";
                    break;
                case UnitType.Mech:
                    info.Type = PerkType.Hero;
                    info.Description = "Heavy assault mech.";
                    break;
                case UnitType.Medic:
                    info.Type = PerkType.Hero;
                    info.Description = "Flying support ship.";
                    break;
                case UnitType.DroneSwarm:
                    info.Type = PerkType.Hero;
                    info.Description = "Flying assault drones.";
                    break;
                case UnitType.MDV:
                    info.Type = PerkType.Hero;
                    info.Description = "Movement denial vehicle.";
                    break;
                case UnitType.Commando:
                    info.Type = PerkType.Hero;
                    info.Description = "Ultimate assault infantry. Can capture.";
                    break;
            }

            return info;
        }

        /// <param name="perk"></param>
        /// <returns></returns>
        public static PerkUiInfo GetPerkUiInfo(ActivePerk perk)
        {
            // Same locked rule as for units; Extras carries only the power cost read from
            // ActivePerkInfo.
            PerkUiInfo info = new PerkUiInfo
            {
                Name = GetNameFromType(perk),
                Type = PerkType.Active,
                Sprite = GetActivePerkSprite(perk, false),
                LargeSprite = GetActivePerkSprite(perk, true),
                UnlockLevel = LevelInfo.GetLevelUnlocked(perk),
                Locked = LevelInfo.GetLevelUnlocked(perk) > LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp),
                Extras = new ActivePerkUiInfoExtras
                {
                    PowerCost = ActivePerkInfo.GetCost(perk)
                }
            };

            // An active perk not listed here comes back without a description, and GetNameFromType
            // and GetActivePerkSprite give null for it.
            switch (perk)
            {
                case ActivePerk.All:
                    info.Description = "All perks.";
                    break;
                case ActivePerk.AirStrike:
                    info.Description = "Calls in a massive air strike anywhere you choose.";
                    break;
                case ActivePerk.Charge:
                    info.Description = "All your units gain +2 movement to their regular movement distance.";
                    break;
                case ActivePerk.Heal:
                    info.Description = "Adds +5 health to your units up to 100% of their health.";
                    break;
                case ActivePerk.Magnet:
                    info.Description = "Blocks all enemy units from moving or attacking for one round.";
                    break;
                case ActivePerk.DoubleDamage:
                    info.Description = "All your units do 2x their normal damage for one round.";
                    break;
                case ActivePerk.DeepStrike:
                    info.Description = "Drop in a Scout unit almost anywhere on the map.";
                    break;
                case ActivePerk.Hover:
                    info.Description = "Allows one friendly unit to ignore movement and terrain penalties for one round.";
                    break;
            }

            return info;
        }

        /// <param name="perk"></param>
        /// <returns></returns>
        public static PerkUiInfo GetPerkUiInfo(PassivePerk perk)
        {
            // No Extras is assigned, so passive records carry a null Extras.
            PerkUiInfo info = new PerkUiInfo
            {
                Name = GetNameFromType(perk),
                Type = PerkType.Passive,
                Sprite = GetPassivePerkSprite(perk, false),
                LargeSprite = GetPassivePerkSprite(perk, true),
                UnlockLevel = LevelInfo.GetLevelUnlocked(perk),
                Locked = LevelInfo.GetLevelUnlocked(perk) > LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp),
            };

            switch (perk)
            {
                case PassivePerk.All:
                    info.Description = "All perks.";
                    break;
                case PassivePerk.Berserk:
                    info.Description = "Adds +1 damage to your melee attacks.";
                    break;
                case PassivePerk.Shield:
                    info.Description = "Adds +1 defense against melee attacks.";
                    break;
                case PassivePerk.DoubleDown:
                    info.Description = "You earn double the XP and coins for a win, but nothing for a loss.";
                    break;
                case PassivePerk.PowerBoost:
                    info.Description = "You earn power 60% faster.";
                    break;
                case PassivePerk.Banker:
                    info.Description = "You earn 20% interest on your unspent money at the end of each turn.";
                    break;
                case PassivePerk.Critical:
                    info.Description = "Your units do 4x damage on a critical hit (instead of 2x)";
                    break;
                case PassivePerk.SpeedBoost:
                    info.Description = "Adds +2 movement to your units.";
                    break;
            }

            return info;
        }

        /// <returns></returns>
        public static List<PerkUiInfo> GetAllPerks()
        {
            // Units first, then active perks, then passive perks; the order inside each group is
            // the display order, for example DroneSwarm before Medic. The All entries are never
            // added, so they are reached only by calling GetPerkUiInfo directly. Each call reads
            // XP again, so the list reflects progress at the time it is built.
            var list = new List<PerkUiInfo>();

            list.Add(GetPerkUiInfo(UnitType.Scout));
            list.Add(GetPerkUiInfo(UnitType.Tank));
            list.Add(GetPerkUiInfo(UnitType.ThunderArtillery));
            list.Add(GetPerkUiInfo(UnitType.Javelin));
            list.Add(GetPerkUiInfo(UnitType.FlakCannon));
            list.Add(GetPerkUiInfo(UnitType.Bomber));
            list.Add(GetPerkUiInfo(UnitType.Mech));
            list.Add(GetPerkUiInfo(UnitType.DroneSwarm));
            list.Add(GetPerkUiInfo(UnitType.Medic));
            list.Add(GetPerkUiInfo(UnitType.Commando));
            list.Add(GetPerkUiInfo(UnitType.MDV));

            // Active perks
            list.Add(GetPerkUiInfo(ActivePerk.Heal));
            list.Add(GetPerkUiInfo(ActivePerk.Magnet));
            list.Add(GetPerkUiInfo(ActivePerk.Hover));
            list.Add(GetPerkUiInfo(ActivePerk.Charge));
            list.Add(GetPerkUiInfo(ActivePerk.DoubleDamage));
            list.Add(GetPerkUiInfo(ActivePerk.DeepStrike));
            list.Add(GetPerkUiInfo(ActivePerk.AirStrike));

            // Passive perks
            list.Add(GetPerkUiInfo(PassivePerk.Berserk));
            list.Add(GetPerkUiInfo(PassivePerk.Shield));
            list.Add(GetPerkUiInfo(PassivePerk.DoubleDown));
            list.Add(GetPerkUiInfo(PassivePerk.PowerBoost));
            list.Add(GetPerkUiInfo(PassivePerk.Critical));
            list.Add(GetPerkUiInfo(PassivePerk.Banker));
            list.Add(GetPerkUiInfo(PassivePerk.SpeedBoost));

            return list;
        }

        /// <summary>
        /// Display names do not always match the enum names: DoubleDamage is shown as "Weapons
        /// Free" and Charge carries an exclamation mark. Unlisted values give null.
        /// </summary>
        private static string GetNameFromType(ActivePerk type)
        {
            switch (type)
            {
                case ActivePerk.All:
                    return "All";
                case ActivePerk.AirStrike:
                    return "Air Strike";
                case ActivePerk.Charge:
                    return "Charge!";
                case ActivePerk.DeepStrike:
                    return "Deep Strike";
                case ActivePerk.Heal:
                    return "Heal";
                case ActivePerk.Hover:
                    return "Hover";
                case ActivePerk.Magnet:
                    return "Magnet";
                case ActivePerk.DoubleDamage:
                    return "Weapons Free";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shield is shown as "Steel Shield" and Critical as "Super Critical"; unlisted values give
        /// null.
        /// </summary>
        private static string GetNameFromType(PassivePerk type)
        {
            switch (type)
            {
                case PassivePerk.All:
                    return "All";
                case PassivePerk.Banker:
                    return "Banker";
                case PassivePerk.Berserk:
                    return "Berserk";
                case PassivePerk.DoubleDown:
                    return "Double Down";
                case PassivePerk.PowerBoost:
                    return "Power Boost";
                case PassivePerk.SpeedBoost:
                    return "Speed Boost";
                case PassivePerk.Shield:
                    return "Steel Shield";
                case PassivePerk.Critical:
                    return "Super Critical";
                default:
                    return null;
            }
        }

        private static Sprite GetActivePerkSprite(ActivePerk perk, bool largeIcon)
        {
            // With largeIcon true the key gets "_unlock" appended, so Heal looks up "Heal_unlock",
            // and with false it looks up plain "Heal".
            var suffix = (largeIcon == true ? "_unlock" : string.Empty);
            var sheet = SpriteSheet.GetSheet("Perks");

            switch (perk)
            {
                case ActivePerk.All:
                    // All uses "AllActive", which keeps it apart from the passive "AllPassive" key
                    // on the same "Perks" sheet.
                    return sheet.GetSprite("AllActive" + suffix);
                case ActivePerk.Charge:
                    return sheet.GetSprite("Charge" + suffix);
                case ActivePerk.Heal:
                    return sheet.GetSprite("Heal" + suffix);
                case ActivePerk.Magnet:
                    return sheet.GetSprite("Magnet" + suffix);
                case ActivePerk.DoubleDamage:
                    return sheet.GetSprite("WeaponsFree" + suffix);
                case ActivePerk.DeepStrike:
                    return sheet.GetSprite("DeepStrike" + suffix);
                case ActivePerk.Hover:
                    return sheet.GetSprite("Hover" + suffix);
                case ActivePerk.AirStrike:
                    // This key is spelled "Airstrike", which differs in case from the AirStrike
                    // enum name.
                    return sheet.GetSprite("Airstrike" + suffix);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same suffix scheme and "Perks" sheet as the active variant; keys follow the
        /// display names rather than the enum names, e.g. Shield uses "SteelShield" and Critical
        /// "SuperCritical". Unlisted values give null.
        /// </summary>
        private static Sprite GetPassivePerkSprite(PassivePerk perk, bool largeIcon)
        {
            var suffix = (largeIcon == true ? "_unlock" : string.Empty);
            var sheet = SpriteSheet.GetSheet("Perks");

            switch (perk)
            {
                case PassivePerk.All:
                    return sheet.GetSprite("AllPassive" + suffix);
                case PassivePerk.Berserk:
                    return sheet.GetSprite("Berserk" + suffix);
                case PassivePerk.Shield:
                    return sheet.GetSprite("SteelShield" + suffix);
                case PassivePerk.DoubleDown:
                    return sheet.GetSprite("DoubleDown" + suffix);
                case PassivePerk.PowerBoost:
                    return sheet.GetSprite("PowerBoost" + suffix);
                case PassivePerk.Banker:
                    return sheet.GetSprite("Banker" + suffix);
                case PassivePerk.Critical:
                    return sheet.GetSprite("SuperCritical" + suffix);
                case PassivePerk.SpeedBoost:
                    return sheet.GetSprite("SpeedBoost" + suffix);
                default:
                    return null;
            }
        }
    }
}

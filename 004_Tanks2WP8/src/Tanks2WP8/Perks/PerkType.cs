/*
 * Four perk categories: Unit, Hero, Active and Passive; Unit is the default value.
 */
namespace Tanks2WP8.Perks
{
    public enum PerkType
    {
        Unit,
        Hero,
        Active,
        Passive
    }
}

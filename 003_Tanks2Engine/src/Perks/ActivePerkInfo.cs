/*
 * Gives the purchase cost of each active perk as a fixed number.
 */
namespace Tanks2Engine.Perks
{
    public static class ActivePerkInfo
    {
        public static int GetCost(ActivePerk perk)
        {
            switch (perk)
            {
                case ActivePerk.Charge: return 125;
                case ActivePerk.Heal: return 150;
                case ActivePerk.Magnet: return 200;
                case ActivePerk.DoubleDamage: return 175;
                case ActivePerk.DeepStrike: return 200;
                case ActivePerk.Hover: return 80;
                case ActivePerk.AirStrike: return 250;
                // Any perk not listed, including unknown numeric values, costs 0.
                default: return 0;
            }
        }
    }
}

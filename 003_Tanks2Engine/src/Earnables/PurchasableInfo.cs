/*
 * Holds a fixed catalog of the items a player can buy, exposed through a single lookup by
 * Purchasable value. Each entry is one PurchasableInfo built once in a static dictionary, so every
 * caller of GetInfo gets the same shared instance. Entries fall into two groups. Items priced in
 * Coins may unlock a lasting DurablePurchase. Coin packs priced in Cents set CoinsEarned and a
 * CoinRefillAmount label instead.
 */
namespace Tanks2Engine.Earnables
{
    using System.Collections.Generic;

    public class PurchasableInfo
    {
        #region Static fields
        /// <summary>
        /// Keyed by the same Purchasable value stored in each entry, so an entry's Purchasable
        /// property matches its key. Entries that set no Description, PurchaseConfirmation or
        /// Durable keep null or the enum's default there; for instance the four cheapest Coins
        /// items have no text at all. The Cents packs share one confirmation template with a {0}
        /// placeholder, which a caller has to fill through composite formatting before showing it.
        /// </summary>
        private static readonly Dictionary<Purchasable, PurchasableInfo> Info = new Dictionary<Purchasable, PurchasableInfo>
        {
            {
                Purchasable.BoostPower, new PurchasableInfo
                {
                    Purchasable = Purchasable.BoostPower,
                    Name = "Boost Power",
                    Cost = 50,
                    Currency = PurchasableCurrency.Coins
                }
            },
            {
                Purchasable.PlayTurnForMe, new PurchasableInfo
                {
                    Purchasable = Purchasable.PlayTurnForMe,
                    Name = "AutoPlay",
                    Cost = 5,
                    Currency = PurchasableCurrency.Coins
                }
            },
            {
                Purchasable.RedoTurn, new PurchasableInfo
                {
                    Purchasable = Purchasable.RedoTurn,
                    Name = "Redo Turn",
                    Cost = 10,
                    Currency = PurchasableCurrency.Coins
                }
            },
            {
                Purchasable.Taunt, new PurchasableInfo
                {
                    Purchasable = Purchasable.Taunt,
                    Name = "Taunt",
                    Cost = 3,
                    Currency = PurchasableCurrency.Coins
                }
            },
            {
                Purchasable.TurnOffAds, new PurchasableInfo
                {
                    Purchasable = Purchasable.TurnOffAds,
                    Name = "Turn off ads",
                    Cost = 300,
                    Currency = PurchasableCurrency.Coins,
                    Description = "Permanently disables all advertising in the game.",
                    PurchaseConfirmation = "You will no longer see any advertising in the game.",
                    Durable = DurablePurchase.AdRemoved
                }
            },
            {
                Purchasable.CamoUnits, new PurchasableInfo
                {
                    Purchasable = Purchasable.CamoUnits,
                    Name = "Camo units",
                    Cost = 100,
                    Currency = PurchasableCurrency.Coins,
                    Description = "Permanently gives you the option of picking Camouflage skin for your units.",
                    PurchaseConfirmation = "You now have the option to pick Camouflage skin when you create new games.",
                    Durable = DurablePurchase.CamoUnits
                }
            },
            {
                Purchasable.EarnXpFaster, new PurchasableInfo
                {
                    Purchasable = Purchasable.EarnXpFaster,
                    Name = "Earn XP 10% faster",
                    Cost = 575,
                    Currency = PurchasableCurrency.Coins,
                    Description = "Permanently gives you a 10% boost to the rate you earn XP.",
                    PurchaseConfirmation = "You will now earn 10% more XP at the end of each game.",
                    Durable = DurablePurchase.XpBoost
                }
            },
            {
                Purchasable.GoldCoins, new PurchasableInfo
                {
                    Purchasable = Purchasable.GoldCoins,
                    Name = "Gold coins (+80)",
                    Cost = 99,
                    Currency = PurchasableCurrency.Cents,
                    CoinRefillAmount = "+80",
                    CoinsEarned = 80,
                    Description = "Gives you 80 gold coins.",
                    PurchaseConfirmation = "{0} gold coins have been deposited into your account."
                }
            },
            {
                Purchasable.MysteryBox, new PurchasableInfo
                {
                    Purchasable = Purchasable.MysteryBox,
                    Name = "Mystery box (+?)",
                    Cost = 199,
                    Currency = PurchasableCurrency.Cents,
                    CoinRefillAmount = "+?",
                    CoinsEarned = -1,
                    Description = "Gives you between 100 and 200 gold coins with a rare chance of earning _a lot_ more.",
                    PurchaseConfirmation = "{0} gold coins have been deposited into your account."
                }
            },
            {
                Purchasable.GoldBar, new PurchasableInfo
                {
                    Purchasable = Purchasable.GoldBar,
                    Name = "Gold bar (+250)",
                    Cost = 299,
                    Currency = PurchasableCurrency.Cents,
                    CoinRefillAmount = "+250",
                    CoinsEarned = 250,
                    Description = "Gives you 250 gold coins.",
                    PurchaseConfirmation = "{0} gold coins have been deposited into your account."
                }
            },
            {
                Purchasable.GoldChest, new PurchasableInfo
                {
                    Purchasable = Purchasable.GoldChest,
                    Name = "Gold chest (+500)",
                    Cost = 699,
                    Currency = PurchasableCurrency.Cents,
                    CoinRefillAmount = "+500",
                    CoinsEarned = 500,
                    Description = "Gives you 500 gold coins.",
                    PurchaseConfirmation = "{0} gold coins have been deposited into your account."
                }
            },
            {
                Purchasable.GoldTreasure, new PurchasableInfo
                {
                    Purchasable = Purchasable.GoldTreasure,
                    Name = "Gold treasure (+9000)",
                    Cost = 8999,
                    Currency = PurchasableCurrency.Cents,
                    CoinRefillAmount = "+9000",
                    CoinsEarned = 9000,
                    Description = "Gives you 9000 gold coins.",
                    PurchaseConfirmation = "{0} gold coins have been deposited into your account."
                }
            }
        };
        #endregion

        /// <summary>
        /// Setters are private, so values come only from the object initializers in the static
        /// dictionary and do not change afterwards.
        /// </summary>
        public Purchasable Purchasable { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string PurchaseConfirmation { get; private set; }
        /// <summary>
        /// Counted in the unit named by Currency: BoostPower's 50 means 50 coins, while GoldCoins'
        /// 99 means 99 cents.
        /// </summary>
        public int Cost { get; private set; }
        /// <summary>
        /// Display label only; for the fixed packs it mirrors CoinsEarned as text, e.g. "+80"
        /// beside 80.
        /// </summary>
        public string CoinRefillAmount { get; private set; }
        /// <summary>
        /// Zero for the Coins items, which do not set it. MysteryBox stores -1 here with a "+?"
        /// label in place of a fixed count, so reading this field as a coin amount would give -1
        /// for that item.
        /// </summary>
        public int CoinsEarned { get; private set; }
        public PurchasableCurrency Currency { get; private set; }
        /// <summary>
        /// Left at the enum's default for every item except the three permanent unlocks, which map
        /// to AdRemoved, CamoUnits and XpBoost.
        /// </summary>
        public DurablePurchase Durable { get; private set; }

        /// <summary>
        /// Plain indexer lookup: a Purchasable value with no entry in the dictionary throws
        /// KeyNotFoundException rather than returning null, so each new enum member needs an entry
        /// here before it can be looked up.
        /// </summary>
        public static PurchasableInfo GetInfo(Purchasable purchasable)
        {
            return Info[purchasable];
        }
    }
}

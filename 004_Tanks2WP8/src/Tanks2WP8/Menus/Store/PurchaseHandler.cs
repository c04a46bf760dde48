/*
 * Spends in-game coins on a store item and rolls a random coin amount for the mystery box.
 * HandlePurchase looks up the item's cost and opens a coin refill popup when the balance is short.
 * It then checks the balance again and, if it covers the cost, records a transaction that
 * subtracts the cost, with the item's durable flag when there is one. GetMysteryBoxAmount maps one
 * random draw to one of four fixed coin amounts.
 */
using MelneLor.Controls;

using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;

using Tanks2WP8.Earnables;

using System;


namespace Tanks2WP8.Menus.Store
{
    /// <summary>
    /// Provides game code access to purchasing items.
    /// </summary>
    public static class PurchaseHandler
    {
        /// <summary>
        /// Handles a purchase.
        /// </summary>
        /// <param name="purchasable">
        /// The item to purchase.
        /// </param>
        /// <returns>
        /// True, if the purchase was successful.  Otherwise, false.
        /// </returns>
        public static bool HandlePurchase(ControlBasedScreen screen, Purchasable purchasable)
        {
            PurchasableInfo info = PurchasableInfo.GetInfo(purchasable);
            // The refill popup is only created here; this method does not wait for it or act on
            // its result.
            if (EarnableManager.Instance.Coins < info.Cost)
            {
                StoreCoinRefillPopup popup = new StoreCoinRefillPopup(screen);
            }

            // The balance is read again after the popup is created, so the result is true only if
            // the coins cover the cost at this moment.
            if (EarnableManager.Instance.Coins >= info.Cost)
            {
                DurablePurchase durable = PurchasableInfo.GetInfo(purchasable).Durable;
                if (durable != DurablePurchase.NoDurable)
                {
                    // The coin change is the negated cost, so a cost of 150 is recorded as -150
                    // against the balance.
                    EarnableManager.Instance.RecordTransaction(
                        Guid.NewGuid(),
                        "Purchase" + purchasable.ToString(),
                        0,
                        -info.Cost,
                        durable);
                }
                else
                {
                    EarnableManager.Instance.RecordTransaction(
                        Guid.NewGuid(),
                        "Purchase" + purchasable.ToString(),
                        0,
                        -info.Cost);
                }
                return true;
            }
            return false;
        }

        public static int GetMysteryBoxAmount()
        {
            // Draws below 60 give 100 coins, 60 to 97 give 200, 98 gives 500, and any higher draw
            // gives 1000. For example, a draw of 97 returns 200.
            int randomOutcomeProbability = new FastRandom().Next(100);
            if (randomOutcomeProbability < 60)
            {
                return 100;
            }
            if (randomOutcomeProbability < 98)
            {
                return 200;
            }
            if (randomOutcomeProbability < 99)
            {
                return 500;
            }
            return 1000;
        }
    }
}

/*
 * Platform purchase contract: look up a price, start a purchase, and report completion through
 * PurchaseComplete. Tanks2Game subscribes to the event before it calls OnStartedUp.
 */
using System;
using NetworkTypes;
using Tanks2Engine.Earnables;

namespace Tanks2WP8.Platform
{
    public interface IInAppPurchase
    {
        string GetPrice(Purchasable purchaseable);
        void DoPurchase(Purchasable purchasable);

        event EventHandler<PurchaseCompleteEventArgs> PurchaseComplete;

        void OnStartedUp();
    }
}

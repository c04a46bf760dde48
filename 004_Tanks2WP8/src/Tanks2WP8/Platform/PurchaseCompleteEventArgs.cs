/*
 * Event data for a finished purchase, carrying the purchased item and the coins gained, both set
 * after construction.
 */
using System;

using Tanks2Engine.Earnables;

namespace Tanks2WP8.Platform
{
    public class PurchaseCompleteEventArgs : EventArgs
    {
        public PurchaseCompleteEventArgs() { }

        public Purchasable Purchaseable { get; set; }
        public int CoinsGained { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Tanks2WP8.Networking
{
    /// <summary>
    /// The xp, coins and durables the server holds after a sync. TransactionId names the sync that
    /// returned it; the transactions sent in that sync are released against it.
    /// </summary>
    public class EarnablesBalance
    {
        public int Xp { get; set; }

        public int Coins { get; set; }

        /// <summary>
        /// DurablePurchase values as ints.
        /// </summary>
        public List<int> Purchases { get; set; }

        public Guid TransactionId { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NetworkTypes;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Networking
{
    /// <summary>
    /// Sends the signed-in user's earnable transactions to the server and returns the balance it
    /// reports back.
    /// </summary>
    public class EarnablesEndpoint
    {
        /// <summary>
        /// The most transactions the earnable manager puts in one batch.
        /// </summary>
        public const int TransactionsLimit = 50;

        /// <summary>
        /// Posts every transaction given; callers check that a user is signed in.
        /// </summary>
        public async Task<EarnablesBalance> SyncTransactions(List<EarnableTransaction> transactions)
        {
            var balance = await NetworkOperations.PostEarnables(PlatformDependencies.Settings.UserId.Value, transactions);
            balance.TransactionId = Guid.NewGuid();
            return balance;
        }
    }
}

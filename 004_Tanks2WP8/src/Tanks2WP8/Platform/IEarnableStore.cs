using System;
using System.Collections.Generic;

using NetworkTypes;
using System.Threading.Tasks;

namespace Tanks2WP8.Platform
{
    /// <summary>
    /// Local record of earnable transactions, each identified by a transaction id.
    /// </summary>
    public interface IEarnableStore
    {
        Task<List<EarnableTransaction>> GetTransactions();
        
        Task SaveTransaction(EarnableTransaction transaction);
        Task DeleteTransaction(Guid transactionId);

        /// <summary>
        /// Drops a transaction the server has taken in the sync named by syncId.
        /// </summary>
        Task ReleaseTransaction(Guid transactionId, Guid syncId);
    }
}

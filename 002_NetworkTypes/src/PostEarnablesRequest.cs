/*
 * Request that posts a list of EarnableTransaction records for one user Guid.
 */
using System;
using System.Collections.Generic;

namespace NetworkTypes
{
    public class PostEarnablesRequest : RequestBase
    {
        public PostEarnablesRequest() { }
        public Guid UserId { get; set; }
        public List<EarnableTransaction> Transactions { get; set; }
    }
}

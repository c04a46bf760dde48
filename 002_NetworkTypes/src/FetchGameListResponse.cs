/*
 * Response that carries a list of GameSummary records; the list is null unless it is assigned.
 */
using System.Collections.Generic;

namespace NetworkTypes
{
    public class FetchGameListResponse : ResponseBase
    {
        public FetchGameListResponse() { }
        public List<GameSummary> Games { get; set; }
    }
}

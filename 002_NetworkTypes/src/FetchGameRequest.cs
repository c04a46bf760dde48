/*
 * Request that identifies one user and one game by Guid, plus the RequestBase fields.
 */
using System;

namespace NetworkTypes
{
    public class FetchGameRequest : RequestBase
    {
        public FetchGameRequest() { }
        public Guid UserId { get; set; }
        public Guid GameId { get; set; }
    }
}

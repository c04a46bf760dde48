/*
 * Request that names a user and a game by Guid, in addition to the RequestBase fields.
 */
using System;

namespace NetworkTypes
{
    public class ClearGameRequest : RequestBase 
    {
        public ClearGameRequest() { }
        public Guid UserId { get; set; }
        public Guid GameId { get; set; }
    }
}

/*
 * Request that carries only a user Guid beyond the RequestBase fields.
 */
using System;

namespace NetworkTypes
{
    public class MatchMeRequest : RequestBase
    {
        public MatchMeRequest() { }
        public Guid UserId { get; set; }
    }
}

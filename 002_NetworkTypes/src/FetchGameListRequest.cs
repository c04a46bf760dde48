/*
 * Request that carries only a user Guid on top of the RequestBase fields.
 */
using System;

namespace NetworkTypes
{
    public class FetchGameListRequest : RequestBase
    {
        public FetchGameListRequest() { }
        public Guid UserId { get; set; }
    }
}

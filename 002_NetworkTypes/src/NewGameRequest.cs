/*
 * Request to create a game, holding the creator's Guid, an OtherEmail string, an OtherPublicId
 * Guid, a map name and a game state string.
 */
using System;

namespace NetworkTypes
{
    public class NewGameRequest : RequestBase
    {
        public NewGameRequest() { }
        public Guid CreatorUserId { get; set; }

        public String OtherEmail { get; set; }

        public Guid OtherPublicId { get; set; }
        public String MapName { get; set; }

        public String GameState { get; set; }
    }
}

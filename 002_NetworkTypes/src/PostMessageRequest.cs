/*
 * Request that posts a message string to a game, with the player's Guid and a player index.
 */
using System;

namespace NetworkTypes
{
    public class PostMessageRequest : RequestBase
    {
        public PostMessageRequest() { }
        public Guid PlayerId { get; set; }
        public Guid GameId { get; set; }
        public int PlayerIndex { get; set; }
        public String Message { get; set; }
    }
}

/*
 * One message, holding a timestamp, a player index and the message text.
 */
using System;

namespace NetworkTypes
{
    public class GameMessage
    {
        public GameMessage() { }
        public DateTime Timestamp { get; set; }
        public int PlayerIndex { get; set; }
        public String Message { get; set; }
    }
}

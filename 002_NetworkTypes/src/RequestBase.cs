using System;

namespace NetworkTypes
{
    /// <summary>
    /// Platform holds an OsPlatform as an int, and a default of zero means Unknown. Every request
    /// carries these fields.
    /// </summary>
    public class RequestBase
    {
        public RequestBase() { }

        // So that we know what agent to reply with.
        public int Platform { get; set; }

        // The device (not the user) that is making the request.
        public Guid DeviceId { get; set; }

        // The version of the game engine that's making the request. 
        public int RuleSetVersion { get; set; }
    }
}

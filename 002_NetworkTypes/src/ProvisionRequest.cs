using System;

namespace NetworkTypes
{
    /// <summary>
    /// Creates a new account; the display name may come back changed.
    /// </summary>
    public class ProvisionRequest : RequestBase
    {
        public ProvisionRequest() { }

        // A reasonable (not necessarily verified) email address
        public String EmailAddress { get; set; }

        // The player's displayed name in the UI.
        public String DisplayName { get; set; }
    }
}

using System;

namespace NetworkTypes
{
    /// <summary>
    /// DisplayName may differ from the one asked for.
    /// </summary>
    public class ProvisionResponse : ResponseBase
    {
        public ProvisionResponse() { }

        // The new user account ID.
        public Guid UserId { get; set; }

        // The confirmed display name the user got.
        public String DisplayName { get; set; }
    }
}

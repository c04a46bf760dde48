/*
 * Plain data pairing a user's GUID identifier with a display name.
 */
using System;

namespace Tanks2WP8.Networking
{
    public class ProvisionData
    {
        public Guid UserId { get; set; }

        public string DisplayName { get; set; }
    }
}

using System;

namespace Tanks2WP8.Platform
{
    /// <summary>
    /// Describes a platform contact
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Display name of user
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Email address of user
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// Public ID of user (GUID)
        /// </summary>
        public Guid PublicId { get; set; }

        /// <returns></returns>
        public override string ToString()
        {
            // Falls back to Email when Name is null or empty, so the result is null when both are
            // missing.
            return (string.IsNullOrEmpty(Name) ? Email : Name);
        }
    }
}

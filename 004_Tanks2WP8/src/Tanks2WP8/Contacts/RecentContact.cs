/*
 * Plain data holder for a contact's public id, name and pinned flag.
 */
using System;

namespace Tanks2WP8.Contacts
{
    public class RecentContact
    {
        public Guid PublicId { get; set; }
        public string Name { get; set; }
        public bool IsPinned { get; set; }
    }
}

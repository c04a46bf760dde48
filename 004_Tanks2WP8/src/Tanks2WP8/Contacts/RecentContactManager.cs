/*
 * Keeps a short list of recently used contacts and stores it as JSON in a data file through the
 * platform settings. The constructor starts a background load that replaces Contacts when the file
 * can be read. AddRecentContact rebuilds the list with pinned entries first, then the new contact,
 * then the other recent ones, and then saves. OnPinStateUpdated also saves. Loading and saving run
 * on worker tasks and swallow every exception, so a failed load leaves the empty list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Contacts
{
    public class RecentContactManager
    {
        /// <summary>
        /// Limits the unpinned entries to the new contact plus at most MaxRecent - 1 others; pinned
        /// entries are not counted.
        /// </summary>
        private const int MaxRecent = 10;

        public static RecentContactManager Instance { get; set; }

        public List<RecentContact> Contacts { get; private set; }

        public RecentContactManager()
        {
            Contacts = new List<RecentContact>();

            // The load is not awaited, so Contacts stays empty until it finishes and may be
            // replaced after callers have already read it.
            Task.Run(async () =>
            {
                try
                {
                    using (var reader = await PlatformDependencies.Settings.GetDataFileStreamReader("recentcontacts.txt"))
                    {
                        if (reader != null)
                        {
                            var serializer = new JsonSerializer();
                            Contacts = serializer.Deserialize(reader, typeof (List<RecentContact>)) as List<RecentContact>;
                        }
                    }
                }
                catch
                {
                    
                }
            });
        }

        public void AddRecentContact(Guid publicId, string name)
        {
            // Does nothing when there is no name, when the id is empty, or when a load has left
            // Contacts null.
            if (Contacts != null && !String.IsNullOrEmpty(name) && publicId != Guid.Empty)
            {
                //Pinned contacts stay where they are
                if (Contacts.Any(c => c.PublicId == publicId && c.IsPinned == true))
                    return;

                var pinnedContacts = Contacts.Where(c => c.IsPinned).ToList();
                // Any unpinned entry with the same id is dropped so the contact shows up only
                // once. Take keeps the first entries, which are the newest because each new
                // contact goes in ahead of them. Example: 3 pinned and 12 unpinned entries give 3
                // + 1 + 9 = 13 entries.
                var otherContacts = Contacts.Where(c => !c.IsPinned && c.PublicId != publicId).Take(MaxRecent - 1).ToList();

                var newRecent = new List<RecentContact>(pinnedContacts);
                newRecent.Add(new RecentContact()
                {
                    IsPinned = false,
                    Name = name,
                    PublicId = publicId
                });
                // A new list is assigned rather than the existing one being changed.
                Contacts = newRecent;
                Contacts.AddRange(otherContacts);

                Save();
            }
        }

        public void OnPinStateUpdated()
        {
            Save();
        }

        private void Save()
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var writer = await PlatformDependencies.Settings.GetDataFileStreamWriter("recentcontacts.txt"))
                    {
                        if (writer != null)
                        {
                            var serializer = new JsonSerializer();
                            serializer.Serialize(writer, Contacts, typeof(List<Platform.Contact>));
                        }
                    }
                }
                catch
                {
                    
                }
            });
        }
    }
}

/*
 * Supplies contacts on Android as an always-empty list, a new one on every read.
 */
using System.Collections.Generic;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    public class AndroidContactInfo : IContactInfo
    {
        public List<Contact> Contacts
        {
            get
            {
                return new List<Contact>();
            }
        }
    }
}

/*
 * Platform contract exposing the device's contacts as a List of Contact.
 */
using System.Collections.Generic;

namespace Tanks2WP8.Platform
{
	public interface IContactInfo
	{
		List<Contact> Contacts { get; }
	}
}

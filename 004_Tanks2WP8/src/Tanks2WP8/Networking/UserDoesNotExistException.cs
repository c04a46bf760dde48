/*
 * Exception type with no data, thrown to signal a missing user.
 */
using System;

namespace Tanks2WP8.Networking
{
    public class UserDoesNotExistException : Exception
    {
        public UserDoesNotExistException()
        {

        }
    }
}

using System;

namespace Tanks2WP8.Networking
{
    /// <summary>
    /// Thrown when the server rejects the display name given at sign-up.
    /// </summary>
    public class InvalidDisplayNameException : Exception
    {
    }
}

/*
 * Carries no data; only its type distinguishes it from other exceptions.
 */
using System;

namespace Tanks2WP8.Networking
{
    public class UpdateRequiredException : Exception
    {
    }
}

/*
 * Platform hook that shows an assert dialog carrying the given message text.
 */
namespace Tanks2WP8.Platform
{
    public interface IDebugging
    {
        void ShowAssertDialog(string message);
    }
}

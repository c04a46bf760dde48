/*
 * Handle to a native ad control that can remove itself from the visual tree.
 */
namespace Tanks2WP8.Platform
{
    public interface IPlatformAdControl
    {
        void RemoveFromVisualTree();
    }
}

/*
 * Platform sound contract: play a named sound, or switch theme music on or off.
 */
namespace Tanks2WP8.Platform
{
    public interface ISoundProvider
    {
        void PlaySound(string name);

        void SetThemeMusicEnabled(bool enabled);
    }
}

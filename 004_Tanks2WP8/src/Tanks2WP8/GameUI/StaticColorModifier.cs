/*
 * A particle modifier that gives each particle a fixed color once, at age zero, and leaves its
 * color alone after that.
 */
using Microsoft.Xna.Framework;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;

namespace Tanks2WP8.GameUI
{
    public class StaticColorModifier : IModifier
    {
        private readonly Color _color;

        public StaticColorModifier(Color color)
        {
            _color = color;
        }

        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            if (particleAge == 0)
                particle.Color = _color;
        }
    }
}

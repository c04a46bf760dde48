// Stands in for DirectionalPull of the Supernova 2D particle engine (third-party, not to be had):
// a steady pull such as gravity.
using Microsoft.Xna.Framework;

namespace Supernova.Particles2D.Modifiers.Movement.Gravity
{
    /// <summary>
    /// Adds Gravity to each particle's velocity every second (velocity is in pixels per 1/60 s).
    /// </summary>
    public class DirectionalPull : IModifier
    {
        public Vector2 Gravity { get; set; }

        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            particle.Velocity += Gravity * (float)elapsedSeconds;
        }
    }
}

// Stands in for AlphaAgeTransform and ScaleAgeTransform of the Supernova 2D particle engine
// (third-party, not to be had): alpha and scale following a particle's age (0 to 1).
using Microsoft.Xna.Framework;
using Supernova.Particles2D.Modifiers;

namespace Supernova.Particles2D.Modifiers.Alpha
{
    /// <summary>
    /// Alpha runs from 1 to 0 over the particle's life, or from 0 to 1 with FadeIn.
    /// </summary>
    public class AlphaAgeTransform : IModifier
    {
        public bool FadeIn { get; set; }

        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            particle.Alpha = FadeIn ? particleAge : 1 - particleAge;
        }
    }
}

namespace Supernova.Particles2D.Modifiers.Scale
{
    /// <summary>
    /// Scale runs in a straight line from StartScale to EndScale over the particle's life.
    /// </summary>
    public class ScaleAgeTransform : IModifier
    {
        public Vector2 StartScale { get; set; }

        public Vector2 EndScale { get; set; }

        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            particle.Scale = Vector2.Lerp(StartScale, EndScale, particleAge);
        }
    }
}

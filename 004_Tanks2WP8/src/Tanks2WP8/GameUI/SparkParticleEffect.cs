/*
 * Two particle modifiers. RotationTransform sets a random start rotation in [-0.5, 0.5) and then
 * pushes it in the direction of sin(rotation), more strongly as the particle ages.
 * AlphaCurveTransform fades a particle in over the first fifth of its life and out over the last
 * fifth.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI
{
    public class RotationTransform : IModifier
    {
        private readonly float _spin;
        
        private FastRandom _random;
        
        public RotationTransform(float spin)
        {
            _spin = spin;
            _random = new FastRandom();
        }
        
        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            // The start rotation is set only on an update where the age is exactly 0.
            if (particleAge == 0)
            {
                particle.Rotation = (float)_random.NextDouble() - 0.5f;
            }
            particle.Rotation += (float)Math.Sin(particle.Rotation) * (particleAge * _spin * (float)elapsedSeconds);
        }
    }

    public class AlphaCurveTransform : IModifier
    {
        public AlphaCurveTransform()
        {

        }

        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            if (particleAge < 0.2f)
            {
                // For example, age 0.1 gives alpha 0.5, and age 0.9 gives 1 - 0.1 × 5 = 0.5.
                // Between 0.2 and 0.8 the alpha is left as it was.
                particle.Alpha = particleAge * 5f;
            }
            else if (particleAge > 0.8f)
                particle.Alpha = 1 - (particleAge - 0.8f) * 5f;

        }
    }

   
}

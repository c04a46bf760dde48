/*
 * CircleEmissionPattern places each particle at a random angle on the edge of a circle around the
 * emit position.
 */
using System;
using Microsoft.Xna.Framework;

namespace Supernova.Particles2D.Patterns
{
    public class CircleEmissionPattern : IEmissionPattern
    {
        private readonly float radius;

        public CircleEmissionPattern(float radius)
        {
            this.radius = radius;
        }

        public Vector2 CalculateParticlePosition(Random random, Vector2 emitPosition)
        {
            // The angle is uniform in [0, 2π). For example, π/2 with radius 10 gives an offset of
            // (0, 10). Particles land on the edge of the circle, never inside it.
            float some_float = (float)(random.NextDouble() * MathHelper.TwoPi);
            Vector2 d = new Vector2((float)Math.Cos(some_float) * this.radius, 
                (float)Math.Sin(some_float) * this.radius);
            return Vector2.Add(emitPosition, d);
        }
    }
}

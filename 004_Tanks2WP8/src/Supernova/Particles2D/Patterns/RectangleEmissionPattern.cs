/*
 * RectangleEmissionPattern spreads particles uniformly over a width by height rectangle centred on
 * the emit position.
 */
using System;
using Microsoft.Xna.Framework;

namespace Supernova.Particles2D.Patterns
{
    public class RectangleEmissionPattern : IEmissionPattern
    {
        private readonly int width;
        private readonly int height;

        public RectangleEmissionPattern(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Vector2 CalculateParticlePosition(Random random, Vector2 emitPosition)
        {
            float halfWidth = this.width / 2F;
            float halfHeight = this.height / 2F;
            Vector2 offset = Vector2.Zero;
            // The span from -halfWidth to halfWidth is the full width, scaled by NextDouble and
            // shifted down by halfWidth. For example, a width of 40 gives X offsets in [-20, 20).
            // The Y offset is worked out the same way.
            offset.X = (float)((halfWidth - -halfWidth) * random.NextDouble() + -halfWidth);
            offset.Y = (float)((halfHeight - -halfHeight) * random.NextDouble() + -halfHeight);
            return Vector2.Add(emitPosition, offset);
        }
    }
}

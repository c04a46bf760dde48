/*
 * Contract that picks a particle's spawn position from an emit position and a supplied Random.
 */
using Microsoft.Xna.Framework;
using System;

namespace Supernova.Particles2D.Patterns
{
    public interface IEmissionPattern
    {
        Vector2 CalculateParticlePosition(Random random, Vector2 emitPosition);
    }
}

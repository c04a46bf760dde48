// Stands in for ParticleEffect2DFactory of the Supernova 2D particle engine (third-party, not to
// be had): the fluent builder the game's effects use.
using System.Collections.Generic;
using Supernova.Particles2D.Modifiers;

namespace Supernova.Particles2D
{
    public class ParticleEffect2DFactory
    {
        private readonly int _maxParticles;
        private readonly int _particleLifespan;
        private readonly List<IModifier> _modifiers = new List<IModifier>();
        private int _emitAmount = 1;
        private float _maxParticleSpeed;

        private ParticleEffect2DFactory(int maxParticles, int particleLifespan)
        {
            _maxParticles = maxParticles;
            _particleLifespan = particleLifespan;
        }

        /// <summary>
        /// A builder for an effect of at most maxParticles live particles, each living
        /// particleLifespan milliseconds.
        /// </summary>
        public static ParticleEffect2DFactory Initialize(int maxParticles, int particleLifespan)
        {
            return new ParticleEffect2DFactory(maxParticles, particleLifespan);
        }

        /// <summary>
        /// Particles woken by each Emit.
        /// </summary>
        public ParticleEffect2DFactory SetEmitAmount(int emitAmount)
        {
            _emitAmount = emitAmount;
            return this;
        }

        /// <summary>
        /// Top speed of a new particle, in pixels per 1/60 s.
        /// </summary>
        public ParticleEffect2DFactory SetMaxParticleSpeed(float maxParticleSpeed)
        {
            _maxParticleSpeed = maxParticleSpeed;
            return this;
        }

        /// <summary>
        /// Modifiers run in the order they are added.
        /// </summary>
        public ParticleEffect2DFactory AddModifier(IModifier modifier)
        {
            _modifiers.Add(modifier);
            return this;
        }

        public ParticleEffect2D Create()
        {
            return new ParticleEffect2D(_maxParticles, _particleLifespan, _emitAmount, _maxParticleSpeed, new List<IModifier>(_modifiers));
        }
    }
}

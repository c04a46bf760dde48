// Stands in for ParticleEffect2D of the Supernova 2D particle engine (third-party, not to be had):
// a fixed pool of particles that are emitted at a point, aged, moved by the modifiers and drawn
// with the effect's textures.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Supernova.Particles2D.Modifiers;

namespace Supernova.Particles2D
{
    public class ParticleEffect2D
    {
        private readonly Particle2D[] _particles;
        private readonly int _emitAmount;
        private readonly float _maxParticleSpeed;
        private readonly Random _random = new Random();

        internal ParticleEffect2D(int maxParticles, int particleLifespan, int emitAmount, float maxParticleSpeed, List<IModifier> modifiers)
        {
            _particles = new Particle2D[maxParticles];
            for (int i = 0; i < maxParticles; i++)
            {
                _particles[i] = new Particle2D();
            }

            ParticleLifespan = particleLifespan;
            _emitAmount = emitAmount;
            _maxParticleSpeed = maxParticleSpeed;
            Modifiers = modifiers;
            Textures = new List<Texture2D>();
        }

        /// <summary>
        /// Milliseconds from emission to death.
        /// </summary>
        public int ParticleLifespan { get; set; }

        public List<IModifier> Modifiers { get; private set; }

        public List<Texture2D> Textures { get; private set; }

        public int ActiveParticleCount { get; private set; }

        /// <summary>
        /// Wakes up to the emit amount of free particles at the position, each with a random
        /// direction and a speed up to the maximum. A full pool emits fewer.
        /// </summary>
        public void Emit(float totalMilliseconds, Vector2 position)
        {
            int emitted = 0;
            foreach (Particle2D particle in _particles)
            {
                if (emitted == _emitAmount)
                    break;
                if (particle.IsActive)
                    continue;

                double angle = _random.NextDouble() * MathHelper.TwoPi;
                float speed = (float)_random.NextDouble() * _maxParticleSpeed;
                particle.IsActive = true;
                particle.InceptionMilliseconds = totalMilliseconds;
                particle.Position = position;
                particle.Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
                particle.Scale = Vector2.One;
                particle.Rotation = 0;
                particle.Alpha = 1;
                particle.Color = Color.White;
                particle.TextureIndex = Textures.Count > 0 ? _random.Next(Textures.Count) : 0;
                emitted++;
                ActiveParticleCount++;
            }
        }

        /// <summary>
        /// Ages every live particle (0 at emission, 1 at the end of its lifespan), lets each
        /// modifier change it, then moves it by its velocity. A particle whose age reaches 1 dies.
        /// </summary>
        public void Update(float totalMilliseconds, float elapsedSeconds)
        {
            foreach (Particle2D particle in _particles)
            {
                if (!particle.IsActive)
                    continue;

                float age = (totalMilliseconds - particle.InceptionMilliseconds) / ParticleLifespan;
                if (age >= 1)
                {
                    particle.IsActive = false;
                    ActiveParticleCount--;
                    continue;
                }

                foreach (IModifier modifier in Modifiers)
                {
                    modifier.Update(age, totalMilliseconds, elapsedSeconds, particle);
                }

                particle.Position += particle.Velocity * elapsedSeconds * 60;
            }
        }

        /// <summary>
        /// Draws each live particle centred on its position, in its colour faded by its alpha.
        /// The caller has begun the sprite batch.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (Particle2D particle in _particles)
            {
                if (!particle.IsActive)
                    continue;

                Texture2D texture = Textures[particle.TextureIndex];
                var origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
                spriteBatch.Draw(texture, particle.Position, null, particle.Color * particle.Alpha,
                    particle.Rotation, origin, particle.Scale, SpriteEffects.None, 0);
            }
        }
    }
}

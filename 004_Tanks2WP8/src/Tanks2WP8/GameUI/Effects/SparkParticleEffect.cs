/*
 * Builds two particle-effect animations, fireball and spark, that each choose a low- or
 * high-intensity particle setup whenever GenerateEffect is called. Both use
 * SparkParticleEffect.EmitModifier. On a particle's first update it gives it a random speed and
 * direction, jitters its start position and turns it to face the way it moves. Each GenerateEffect
 * call also draws a fresh random EmitRestPeriodMs, so the pause between bursts varies each time an
 * effect is generated.
 */
using System;
using MelneLor.Controls;
using Supernova.Particles2D;
using Microsoft.Xna.Framework;
using Tanks2Engine.Utilities;
using Supernova.Particles2D.Modifiers;
using MelneLor.Animations;

namespace Tanks2WP8.GameUI.Effects
{
    public class FireballParticleEffect : ParticleEffectAnimation
    {
        public FireballParticleEffect(Control parentControl, bool isOnTop, bool highIntensity = false) : base(parentControl, isOnTop, parentControl.Parent) 
        {
            _highIntensity = highIntensity;
        }

        protected override ParticleEffect2D GenerateEffect(MelneLor.Controls.ResolutionProvider resolutionProvider)
        {
            ParticleEffect2D effect = null;

            // Low intensity emits 2 per burst with pauses of 300–400 ms. High intensity uses
            // larger factory arguments, a random 5–10 per burst, bigger scales, lower speeds and
            // pauses of only 50–100 ms.
            if (!_highIntensity)
            {
                effect = ParticleEffect2DFactory.Initialize(5, 250)
                    .SetEmitAmount(2)
                    .AddModifier(new AlphaSinTransform())
                    .AddModifier(new RandomScaleCurveTransform(0, 0.2f, 0.4f))
                    .AddModifier(new SparkParticleEffect.EmitModifier(1.5f, 2f, null, resolutionProvider.VixelToPixel(3)))
                    .Create();
                EmitRestPeriodMs = _random.Next(300, 400);
            }
            else
            {
                effect = ParticleEffect2DFactory.Initialize(20, 400)
                    .SetEmitAmount(_random.Next(5, 10))
                    .AddModifier(new AlphaSinTransform())
                    .AddModifier(new RandomScaleCurveTransform(0f, 0.5f, 0.8f))
                    .AddModifier(new SparkParticleEffect.EmitModifier(0.75f, 1.5f, null, resolutionProvider.VixelToPixel(3)))
                    .Create();
                EmitRestPeriodMs = _random.Next(50, 100);
            }
           

            // The texture is added after Create, so both branches share the "Fireball" texture.
            effect.Textures.Add(Core.Misc.TextureManager.Instance.GetTexture("Fireball"));

            return effect;
        }

        private readonly bool _highIntensity;
    }

    public class SparkParticleEffect : ParticleEffectAnimation
    {
        public SparkParticleEffect(Control parentControl, bool isOnTop = true, bool highIntensity = false) : base (parentControl, isOnTop, parentControl.Parent) 
        {
            _highIntensity = highIntensity;
        }

        protected override ParticleEffect2D GenerateEffect(MelneLor.Controls.ResolutionProvider resolutionProvider)
        {
            ParticleEffect2D effect = null;

            // Both branches draw particles from the "Circle" texture and share the same
            // rest-period range. High intensity differs in larger factory arguments, 10 particles
            // per burst and double the emit speed, 0.5–1 instead of 0.25–0.5.
            if (!_highIntensity)
            {
            
                effect = ParticleEffect2DFactory.Initialize(2, 1000)
                    .SetEmitAmount(1)
                    .AddModifier(new AlphaSinTransform())
                    .AddModifier(new RandomScaleCurveTransform(0, 0.6f, 0.8f))
                    .AddModifier(new RandomRotationTransform(0.5f, 4))
                    .AddModifier(new SparkParticleEffect.EmitModifier(0.25f, 0.5f, null, resolutionProvider.VixelToPixel(8)))
                    .Create();
                EmitRestPeriodMs = _random.Next(500, 700);
            }
            else
            {
                effect = ParticleEffect2DFactory.Initialize(20, 800)
                    .SetEmitAmount(10)
                    .AddModifier(new AlphaSinTransform())
                    .AddModifier(new RandomScaleCurveTransform(0, 0.6f, 0.8f))
                    .AddModifier(new RandomRotationTransform(0.5f, 4))
                    .AddModifier(new SparkParticleEffect.EmitModifier(0.5f, 1f, null, resolutionProvider.VixelToPixel(8)))
                    .Create();
                EmitRestPeriodMs = _random.Next(500, 700);
            }


            effect.Textures.Add(Core.Misc.TextureManager.Instance.GetTexture("Circle"));

            return effect;
        }

        public class EmitModifier : IModifier
        {
            /// <summary>
            /// When angle is null, the default delegate picks a random whole number of degrees
            /// through Next(360) and converts it to radians.
            /// </summary>
            public EmitModifier(float minSpeed, float maxSpeed, Func<float> angle, float offsetRadiusInPixels)
            {
                _minSpeed = minSpeed;
                _maxSpeed = maxSpeed;
                // The default delegate reads _random, which is assigned on the next line. This
                // works because the delegate only runs later, inside Update.
                _angle = angle != null ? angle : delegate { return MathHelper.ToRadians(_random.Next(360)); };
                _random = new FastRandom();
                _offsetRadius = offsetRadiusInPixels;

            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                // Age zero marks a particle's first update, so speed, direction, offset and
                // rotation are set once per particle and then left alone.
                if (particleAge == 0)
                {
                    var emitAngle = _angle();
                    // Speed is min + NextDouble·(max − min). For example, min 0.25, max 0.5 and a
                    // draw of 0.4 give 0.35 along +X, which is then rotated by the emit angle.
                    particle.Velocity = Vector2.Transform(new Vector2((float)(_random.NextDouble() * (_maxSpeed - _minSpeed)) + _minSpeed, 0), Matrix.CreateRotationZ(emitAngle));
                    // Each axis is offset independently by up to the radius with a random sign, so
                    // start points fill a square of side 2·radius around the emitter, not a
                    // circle.
                    particle.Position += new Vector2(
                        (_random.NextBool() ? -1 : 1) * (float)_random.NextDouble() * _offsetRadius, 
                        (_random.NextBool() ? -1 : 1) * (float)_random.NextDouble() * _offsetRadius);
                    // A point ten velocity steps ahead gives a direction far enough from the
                    // position for the angle calculation, so rotation follows the direction of
                    // travel.
                    var directionPoint = particle.Position + 10 * particle.Velocity;
                    particle.Rotation = (float)AnimationHelpers.AngleBetween(directionPoint, particle.Position);
                }
            }

            private float _minSpeed;
            private float _maxSpeed;
            private Func<float> _angle;
            private FastRandom _random;
            private float _offsetRadius;
        }

        private readonly bool _highIntensity;
    }
}

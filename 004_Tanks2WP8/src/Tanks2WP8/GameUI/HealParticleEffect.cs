/*
 * Builds the heal particle effect, always passing true for the base class's on-top flag.
 * HealModifier gives each sparkle a random shade of green at birth. A random scale curve then
 * varies its size over a 500 ms life.
 */
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Misc;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Supernova.Particles2D.Modifiers.Alpha;
using Supernova.Particles2D.Modifiers.Scale;
using MelneLor.Controls;

namespace Tanks2WP8.GameUI
{
    /// <summary>
    /// Animates healing sparkles on top of units.
    /// </summary>
    public class HealParticleEffect : ParticleEffectAnimation
    {
        public HealParticleEffect(Control parentControl) 
            : base(parentControl, true, parentControl.Parent)
        {
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            // One particle per emission with a 10 ms rest, capped at 80 particles at 1 vixel of
            // speed.
            var particleEffect = ParticleEffect2DFactory.Initialize(80, 500)
                .SetMaxParticleSpeed(resolutionProvider.VixelToPixel(1))
                .SetEmitAmount(1)
                .AddModifier(new HealModifier())
                .AddModifier(new RandomScaleCurveTransform(0.2f, 0.5f, 0.5f))
                .Create();
            particleEffect.Textures.Add(TextureManager.Instance.GetTexture("Heal"));
            EmitRestPeriodMs = 10;
            return particleEffect;
        }

        /// <summary>
        /// Each instance owns its FastRandom, so every effect draws its own color sequence.
        /// </summary>
        public class HealModifier : IModifier
        {
            private FastRandom _random;

            public HealModifier()
            {
                _random = new FastRandom();
            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                // Age zero only, so the random color is chosen once per particle rather than every
                // frame.
                if (particleAge == 0)
                {
                    particle.Color = ColorHelper.SetSaturation(Color.Green, _random.NextDouble());
                    // Saturation is fully random. If NextDouble returns values in [0, 1),
                    // brightness lands between 0.5 and just under 1; for example, 0.4 gives 0.7.
                    particle.Color = ColorHelper.SetBrightness(particle.Color, 0.5 + _random.NextDouble() / 2.0);
                }
            }
        }
    }
}

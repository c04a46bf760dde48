/*
 * Drives an explosion animation: particles fade in, swell, then shrink and fade while their colour
 * blends from a start colour to an end colour. Particle age is used as a 0-to-1 fraction of life
 * in all three modifiers. The control's scale, colours, opacity factor and texture choice are
 * captured at construction and applied when GenerateEffect builds the effect. The effect re-emits
 * 5 particles every 100 ms.
 */
using MelneLor.Animations;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace Tanks2WP8.GameUI
{
    public class ExplosionParticleEffect : ParticleEffectAnimation
    {
        /// <summary>
        /// Convenience overload with the opacity factor fixed at 1, which leaves the computed alpha
        /// unchanged.
        /// </summary>
        public ExplosionParticleEffect(Control parentControl, float scale, Color startColor, Color endColor, int texture) :
            this(parentControl, scale, startColor, endColor, texture, 1)
        { }

        public ExplosionParticleEffect(Control parentControl, float scale, Color startColor, Color endColor, int texture, float opacityModifier) : base(parentControl, true, parentControl.Parent)
        {
            _scale = scale;
            _startColor = startColor;
            _endColor = endColor;
            _texture = texture;
            _opacity = opacityModifier;
        }
        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            var effect = ParticleEffect2DFactory.Initialize(35, 700)
                .SetMaxParticleSpeed(resolutionProvider.VixelToPixel(0.5f))
                .SetEmitAmount(5)
                .AddModifier(new ExplosionOpacityModifier(_opacity))
                .AddModifier(new ExplosionScaleModifier(_scale))
                .AddModifier(new ExplosionColorModifier(_startColor, _endColor))
                .Create();

            // Textures 0 and 1 both map to "Explosion"; 2 and above append the number, so 3
            // selects "Explosion3".
            effect.Textures.Add(Core.Misc.TextureManager.Instance.GetTexture("Explosion" + (_texture>= 2 ? _texture.ToString() : string.Empty)));

            EmitRestPeriodMs = 100;

            return effect;
        }

        public class ExplosionOpacityModifier : IModifier
        {
            readonly float _opacity;
            public ExplosionOpacityModifier(float opacity)
            {
                _opacity = opacity;
            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                // Fade-in over the first tenth of life: age 0.05 gives alpha 0.5.
                if (particleAge < 0.1)
                {
                    particle.Alpha = particleAge * 10f;
                }
                else if (particleAge > 0.5)
                {
                    // Linear fade-out over the second half: age 0.75 gives 0.5, and age 1 gives 0.
                    particle.Alpha = 1 - (particleAge - 0.5f) * 2;
                }

                // The opacity factor is applied on every update after the age-based value.
                particle.Alpha *= _opacity;
            }
        }

        public class ExplosionScaleModifier : IModifier
        {
            readonly float _scale;
            public ExplosionScaleModifier(float scale)
            {
                _scale= scale;
            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                if (particleAge < 0.5)
                {
                    // Grows linearly to 0.8 at half life; age 0.25 gives 0.4.
                    particle.Scale = particleAge * 2 * 0.8f * Vector2.One;
                }
                else
                {
                    // After half life it shrinks slowly: age 1 gives 0.8 − 0.15 = 0.65, before the
                    // constructor's scale is applied.
                    particle.Scale = (0.8f + (0.5f - particleAge) * 0.3f) * Vector2.One;
                }

                particle.Scale *= _scale;
            }
        }

        public class ExplosionColorModifier : IModifier
        {
            readonly Color _startColor;
            readonly Color _endColor;
            public ExplosionColorModifier(Color startColor, Color endColor)
            {
                _startColor = startColor;
                _endColor = endColor;
            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                // Age is used directly as the blend amount, so the start colour shows at birth and
                // the end colour at the end of life.
                particle.Color = Color.Lerp(_startColor, _endColor, particleAge);
            }
        }

        private readonly float _scale;
        private readonly float _opacity;
        private readonly Color _startColor;
        private readonly Color _endColor;
        private readonly int _texture;
    }
}

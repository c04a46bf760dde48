/*
 * Emits a dense burst of exclamation sprites around a control, with the caller choosing the on-top
 * flag passed to the base ParticleEffectAnimation.
 */
using Supernova.Particles2D;
using Tanks2WP8.Core.Misc;
using MelneLor.Animations;
using MelneLor.Controls;

namespace Tanks2WP8.GameUI
{
    public class ExclamationParticleEffect : ParticleEffectAnimation
    {
        private readonly Control _parentControl;

        public ExclamationParticleEffect(Control parentControl, bool isOnTop)
            : base(parentControl, isOnTop, parentControl.Parent)
        {
            _parentControl = parentControl;
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            // Up to 200 particles live for 500 ms. Alpha follows a sine transform and scale
            // follows a random curve. Three particles are emitted per burst, with only a 10 ms
            // rest period.
            var particleEffect = ParticleEffect2DFactory.Initialize(200, 500)
                .SetMaxParticleSpeed(resolutionProvider.VixelToPixel(4))
                .SetEmitAmount(3)
                .AddModifier(new AlphaSinTransform())
                .AddModifier(new RandomScaleCurveTransform(0, 0.2f, 0.7f))
                .Create();
            particleEffect.Textures.Add(TextureManager.Instance.GetTexture("Exclamation"));
            EmitRestPeriodMs = 10;
            return particleEffect;
        }
    }
}

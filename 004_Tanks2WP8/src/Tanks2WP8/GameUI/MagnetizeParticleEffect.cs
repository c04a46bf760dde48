/*
 * Builds a sparkle effect above a control. Each emission releases five particles. Each particle
 * fades out and shrinks from half size to nothing over 700 ms. No color modifier is added, unlike
 * the dust effect.
 */
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers.Alpha;
using Supernova.Particles2D.Modifiers.Scale;
using Tanks2WP8.Core.Misc;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;

namespace Tanks2WP8.GameUI
{
    public class MagnetizeParticleEffect : ParticleEffectAnimation
    {
        public MagnetizeParticleEffect(Control parentControl)
            : base(parentControl, true, parentControl.Parent)
        {
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            var particleEffect = ParticleEffect2DFactory.Initialize(35, 700)
                .SetMaxParticleSpeed(resolutionProvider.VixelToPixel(2))
                .SetEmitAmount(5)
                .AddModifier(new AlphaAgeTransform { FadeIn = false })
                .AddModifier(new ScaleAgeTransform
                {
                    StartScale = new Vector2(0.5f, 0.5f),
                    EndScale = new Vector2(0, 0)
                })
                .Create();
            particleEffect.Textures.Add(TextureManager.Instance.GetTexture("Sparkle"));
            // Sets the base class's emit rest period to 100 ms whenever the effect is generated.
            EmitRestPeriodMs = 100;

            return particleEffect;
        }
    }
}

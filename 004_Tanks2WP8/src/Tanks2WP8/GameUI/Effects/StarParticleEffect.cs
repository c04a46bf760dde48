/*
 * Builds a star-texture particle effect for a control. The base animation calls GenerateEffect
 * with a resolution provider, and the effect it returns sizes each particle from the scale given
 * to the constructor.
 */
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Supernova.Particles2D;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI.Effects
{
    public class StarParticleEffect : ParticleEffectAnimation
    {
        private readonly float _scale;

        public StarParticleEffect(Control parentControl, bool isOnTop, float scale) : base(parentControl, isOnTop)
        {
            _scale = scale;
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            // Top speed is given as 4 vixels and converted to pixels for the current resolution.
            // Each star grows from 0 to its own random final size between 0.2 and 1.7 times
            // _scale: with scale 2 that is 0.4 to 3.4. Each star also spins at a random 0.5 to 4
            // per second, in either direction.
            var effect = ParticleEffect2DFactory.Initialize(400, 600).SetMaxParticleSpeed(resolutionProvider.VixelToPixel(4)).SetEmitAmount(1)                              
                .AddModifier(new AlphaSinTransform())
                .AddModifier(new RandomScaleCurveTransform(0, 0.2f*_scale, 1.7f*_scale))
                .AddModifier(new RandomRotationTransform(0.5f, 4))
                .Create();

            effect.Textures.Add(TextureManager.Instance.GetTexture("Star"));

            

            EmitRestPeriodMs = 10;

            return effect;
        }
    }
}

/*
 * Makes smoke rise from a control. Particles fade in and out, grow from 0.2 to a random 0.8–1.1
 * scale, drift upward and spin at a random 1–3 per second in either direction.
 */
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Supernova.Particles2D;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Misc;
using Supernova.Particles2D.Modifiers.Movement.Gravity;

namespace Tanks2WP8.GameUI
{
    public class SmokeParticleEffect : ParticleEffectAnimation
    {
        public SmokeParticleEffect(Control parentControl, Vector2? offset = null, bool isOnTop = true) : base(parentControl, isOnTop, parentControl.Parent)
        {
            // An optional extra shift of the emission point, with null meaning no shift is given.
            Offset = offset;
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            var factory = ParticleEffect2DFactory.Initialize(8, 1500).SetEmitAmount(1)
                .AddModifier(new Effects.SparkParticleEffect.EmitModifier(0, 0, null, resolutionProvider.VixelToPixel(8)))                                                 
                .AddModifier(new AlphaCurveTransform())
                .AddModifier(new RandomScaleCurveTransform(0.2f, 0.8f, 1.1f));

            ParticleEffect2D effect;

            effect = factory
                .AddModifier(new DirectionalPull { Gravity = new Vector2(0, -0.5f) }) 
                .AddModifier(new RandomRotationTransform(1, 3))
                .Create();

            effect.Textures.Add(TextureManager.Instance.GetTexture("Smoke"));

            // The emit interval is 200 ms, which is sparse compared with the 10 ms used for stars.
            EmitRestPeriodMs = 200;

            return effect;
        }
    }

   
}

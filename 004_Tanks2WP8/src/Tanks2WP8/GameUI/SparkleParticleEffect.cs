/*
 * Scatters sparkles over a control. Each particle stays where it is emitted, because its top speed
 * is 0. It fades in and out along a sine, grows from 0 to a random 0.6–1 scale and spins at 2–5
 * per second in either direction. The Offset getter returns a new random point on every read, so
 * each emission lands somewhere different over the control.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI
{
    public class SparkleParticleEffect : ParticleEffectAnimation
    {
        /// <summary>
        /// The parent control is kept so the Offset getter can read its width and height.
        /// </summary>
        private readonly Control _parentControl;
        
        public SparkleParticleEffect(Control parentControl, bool isOnTop) : base(parentControl, isOnTop, parentControl.Parent)
        {
            _parentControl = parentControl;
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            var effect = ParticleEffect2DFactory.Initialize(20, 1200).SetMaxParticleSpeed(resolutionProvider.VixelToPixel(0)).SetEmitAmount(1)                              
                .AddModifier(new AlphaSinTransform())
                .AddModifier(new RandomScaleCurveTransform(0, 0.6f, 1))
                .AddModifier(new RandomRotationTransform(2,5))
                .Create();

            effect.Textures.Add(TextureManager.Instance.GetTexture("Sparkle"));

            

            return effect;
        }

        public override Vector2? Offset
        {
            get
            {

                // 0.7 × (r - 0.5) spans ±0.35, so x falls within ±0.35 of the width and y within
                // ±0.21 of the height (0.35 × 0.6). For example, on a 100×100 control the offset
                // stays within ±35 by ±21.
                return 0.7f*new Vector2((((float) _random.NextDouble() - 0.5f)*_parentControl.WidthInVixels),
                    (((float) _random.NextDouble() - 0.5f)*_parentControl.HeightInVixels*0.6f));
            }
            set { base.Offset = value; }
        }
    }

    public class AlphaSinTransform : IModifier
    {
        public AlphaSinTransform()
        {

        }
        public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
                // The sine gives 0 at birth, 1 at half life and 0 again at age 1.
                particle.Alpha = ((float)Math.Sin(particleAge*MathHelper.Pi));
        }
    }

   
}

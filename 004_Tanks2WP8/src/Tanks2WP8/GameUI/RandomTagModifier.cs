/*
 * Particle modifiers that pick one random value for each particle the first time they see it and
 * reuse that value on later updates. RandomRotationTransform uses its value as a signed spin rate.
 * RandomScaleCurveTransform uses its value as the final scale, reached along a smooth-step curve.
 * A subclass must call base.Update before it reads _tag[particle], because the base is what adds
 * the entry.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI
{
    public class RandomRotationTransform : RandomTagModifier
    {
        public RandomRotationTransform(float lowerBound, float upperBound)
            : base(lowerBound, upperBound, true)
        {
        }

        public override void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            base.Update(particleAge, totalMilliseconds, elapsedSeconds, particle);

            // The spin rate is scaled by frame time. For example, a value of -3 with 0.016 s
            // elapsed turns the particle by -0.048.
            particle.Rotation += _tag[particle]*(float) elapsedSeconds;
        }
    }


    public class RandomScaleCurveTransform : RandomTagModifier
    {
        private float _startingScale;
        public RandomScaleCurveTransform(float startingScale, float lowerBound, float upperBound)
            : base(lowerBound, upperBound, false)
        {
            _startingScale = startingScale;
        }



        public override void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            base.Update(particleAge, totalMilliseconds, elapsedSeconds, particle);

            // SmoothStep eases from the starting scale to the particle's value, with particle age
            // as the amount. For example, start 0, value 1.2 and age 0.5 give 0.6.
            particle.Scale = MathHelper.SmoothStep(_startingScale, _tag[particle], particleAge)*Vector2.One;
        }
    }

    public abstract class RandomTagModifier : IModifier
    {
        /// <summary>
        /// Holds one value per particle, keyed by the particle object itself.
        /// </summary>
        protected Dictionary<Particle2D, float> _tag;
        private readonly float _min;
        private readonly float _max;
        private readonly FastRandom _random;
        private readonly bool _flipForSign;

        public RandomTagModifier(float min, float max, bool flipForSign)
        {
            _min = min;
            _max = max;
            _random = new FastRandom();
            _tag = new Dictionary<Particle2D, float>();
            _flipForSign = flipForSign;
        }

        public virtual void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
        {
            if (_tag.ContainsKey(particle) == false)
            {
                // Uniform in [min, max). For example, min 0.5, max 4 and a draw of 0.2 give 0.5 +
                // 0.2 × 3.5 = 1.2.
                float value = (float) _random.NextDouble()*(_max - _min) + _min;

                // When sign flipping is on, about half the particles get a negative value, so the
                // range becomes ±[min, max].
                if (_flipForSign && _random.NextDouble() > 0.5)
                {
                    value *= -1f;
                }

                _tag.Add(particle, value);
            }
        }
    }
}

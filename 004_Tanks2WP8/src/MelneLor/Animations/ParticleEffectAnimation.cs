/*
 * Wraps a particle effect as a one-shot animation hosted by a parent control. Start hands it to
 * the parent through AttachParticleEffect, and each Update call advances a speed-scaled clock,
 * stops the run once Duration passes, emits at the given point when the emit threshold is reached,
 * and ages existing particles. The effect is built lazily from the subclass's GenerateEffect, and
 * with a frame of reference a nested modifier shifts particles by that control's scroll change.
 * Update returns true only after the run has stopped and no particles remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Tanks2Engine.Utilities;
using MelneLor.Controls;

namespace MelneLor.Animations
{
    public abstract class ParticleEffectAnimation : IAnimation
    {
        private ParticleEffect2D _effect;
        private bool _isRunning;
        private bool _hasRun;
        private double _elapsedMs;
        private readonly Control _parent;
        private readonly Control _frameOfReference;
        /// <summary>
        /// Elapsed-time threshold in milliseconds for the next emission; it advances by
        /// EmitRestPeriodMs after each emit.
        /// </summary>
        private float _nextEmitTime;
        protected FastRandom _random;
        /// <summary>
        /// Lifespan read from the effect before any scaling, so each frame divides the base value
        /// and repeated frames don't compound the division.
        /// </summary>
        private int? _actualParticleLifespan;
        
        private readonly bool _isAboveControl;


        /// <summary>
        /// Generates the particle effect. Should be overriden to create the particle effect
        /// </summary>
        /// <param name="resolutionProvider">The resolution provider.</param>
        /// <returns>The generated effect</returns>
        protected abstract ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider);

       
        protected ParticleEffectAnimation(Control parent, bool isAboveControl) : this(parent, isAboveControl, null)
        {
        }

        protected ParticleEffectAnimation(Control parent,bool isAboveControl, Control frameOfReference)
        {
            _parent = parent;
            _isAboveControl = isAboveControl;
            _frameOfReference = frameOfReference;
            _random = new FastRandom();
        }

        public TimeSpan? Duration { get; set; }
        public virtual Vector2? Offset { get; set; }
        public float EmitRestPeriodMs { get; set; }

        private ParticleEffect2D Effect
        {
            get
            {
                // Built on first access, so the subclass's GenerateEffect runs once and the
                // scroller modifier is added only once.
                if (_effect == null)
                {
                    _effect = GenerateEffect(_parent.ResolutionProvider);

                    if(_frameOfReference!=null)
                    {
                        _effect.Modifiers.Add(new ParticleScroller(_frameOfReference));
                    }
                }
                return _effect;
            }
            
        }

        /// <summary>
        /// Starts the animation
        /// </summary>
        public void Start()
        {
            // Once Stop has run, the animation can't be restarted.
            if (_hasRun)
            {
                throw new InvalidOperationException("You can't run a particle effect multiple times");
            }

            // A second Start while running doesn't attach the effect to the parent again.
            if (!_isRunning)
            {
                _isRunning = true;
                _parent.AttachParticleEffect(this, _isAboveControl);
            }
        }

        /// <summary>
        /// Stops the particle animation immediately.
        /// </summary>
        public void Stop()
        {
            // Complete fires only on the transition out of running, so repeated Stop calls raise
            // it at most once.
            if (_isRunning)
            {
                _isRunning = false;
                _hasRun = true;

                if (Complete != null)
                {
                    Complete(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Updates the animation
        /// </summary>
        /// <param name="gameTime">Frame time</param>
        /// <returns>True if the effect is complete and all particles are dead, false otherwise</returns>
        public bool Update(GameTime gameTime, Vector2 emissionPoint, out bool isEmitting)
        {
            // Elapsed time is scaled by the global speed; a 16 ms frame at speed 2 adds 32 ms.
            _elapsedMs += gameTime.ElapsedGameTime.TotalMilliseconds * Animation.AnimationSpeed;

            if (_isRunning)
            {
                // With no Duration the effect keeps emitting until Stop is called.
                if (Duration != null)
                {
                    if (_elapsedMs > Duration.Value.TotalMilliseconds)
                    {
                        Stop();
                    }
                }
            }

            isEmitting = _isRunning;

            // With a rest period of 100 ms emissions happen at 0, 100, 200 ms; a rest period of 0
            // emits every frame, and a long frame still emits only once.
            if (_isRunning && _elapsedMs >= _nextEmitTime)
            {
                if (_actualParticleLifespan == null)
                {
                    _actualParticleLifespan = Effect.ParticleLifespan;
                }

                // Lifespan shrinks as speed rises; a 1000 ms base at speed 2 becomes 500 ms.
                Effect.ParticleLifespan = (int)(_actualParticleLifespan.Value / Animation.AnimationSpeed);
                Effect.Emit((float)gameTime.TotalGameTime.TotalMilliseconds, emissionPoint);
                _nextEmitTime += EmitRestPeriodMs;
            }

            // Runs even after stopping so live particles keep aging and can die out.
            Effect.Update((float)gameTime.TotalGameTime.TotalMilliseconds, (float)gameTime.ElapsedGameTime.TotalSeconds);

            return (!_isRunning) && (Effect.ActiveParticleCount == 0);
        }

        /// <summary>
        /// Draws the particles.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        public void Draw(SpriteBatch spriteBatch)
        {
            Effect.Draw(spriteBatch);
        }

        #region IAnimation Members

        public event EventHandler Complete;

        /// <summary>
        /// Keeps particles fixed to scrolling content by moving each one by the scroll change of
        /// the frame of reference since its last update.
        /// </summary>
        private class ParticleScroller : IModifier
        {
            private readonly Control _frameOfReference;
            private Dictionary<Particle2D, Vector2> _offset; 
            
            public ParticleScroller(Control frameOfReference)
            {
                _frameOfReference = frameOfReference;
                _offset = new Dictionary<Particle2D, Vector2>();
            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                // A particle seen for the first time, or one starting again at age zero, records
                // the current scroll offset so it gets no shift this frame.
                if (!_offset.Keys.Contains(particle))
                {
                    _offset.Add(particle, _frameOfReference.ScrollOffsetInVixels);
                }
                else if (particleAge == 0f)
                {
                    _offset[particle] = _frameOfReference.ScrollOffsetInVixels;
                }

                // Scroll going from (0,10) to (0,30) vixels moves the particle by (0,20) vixels
                // converted to pixels.
                particle.Position += _frameOfReference.ResolutionProvider.VixelToPixel(_frameOfReference.ScrollOffsetInVixels - _offset[particle]);
                // Storing the current offset means the next update applies only newer scrolling.
                _offset[particle] = _frameOfReference.ScrollOffsetInVixels;
            }
        }

        #endregion
    }
}

/*
 * Animation is the base class for every timed animation. Start registers it with its screen, and
 * the screen calls Update each frame. Update counts down Delay, advances Position toward 1, and
 * computes EasedPosition from the chosen curve. It then calls the overridable Animate so
 * subclasses can apply the new values. On the frame that reaches 1, it raises Complete and returns
 * true.
 */
using System;
using Microsoft.Xna.Framework;
using Tanks2Engine.Utilities;

namespace MelneLor.Animations
{
	public class Animation : IAnimation
	{
		public event EventHandler Complete;

    	static Animation()
		{
			// All animations share one speed factor, starting at 1. For example, 2 runs every
			// delay and duration twice as fast.
			AnimationSpeed = 1;
		}

		// Current animation speed
		public static float AnimationSpeed { get; set; }

		// The screen that owns this animation
		public Controls.ControlBasedScreen Screen { get; private set; }

		// Delay before animating
		public TimeSpan Delay { get; set; }

		// Duration of animation
		public TimeSpan Duration { get; set; }

        // The position while animating
        public float Position { get; private set; }

        // The easing funtion to use
		public EaseFunction EaseFunction = EaseFunction.SmoothStep;
  
   		// Ease position
		public float EasedPosition { get; private set; }

		public Animation(Controls.ControlBasedScreen screen, TimeSpan duration)
		{
			Screen = screen;
			Duration = duration;
            // A negative duration is reported through the logger and then clamped to zero, so
            // Update treats it as instant.
            Tanks2Engine.Utilities.Logger.Instance.Assert(duration.TotalMilliseconds >= 0, "Attempt to start an animation with negative time");
			if (duration.TotalMilliseconds < 0) Duration = TimeSpan.FromSeconds(0);
		}

		// The main start method
		public virtual void Start()
		{
			Screen.AddAnimation(this);
		}

		// The main update method, called bu the screen
		public bool Update(GameTime gameTime)
		{
			bool complete = false;

			// The delay counts down at the shared speed. No progress is made on any frame that
			// starts with delay left, including the frame that uses it up; leftover time past zero
			// is dropped.
			if (Delay > TimeSpan.Zero)
			{
				Delay -= TimeSpan.FromMilliseconds(gameTime.ElapsedGameTime.TotalMilliseconds * AnimationSpeed);
				return false;
			}

			// Durations under 1 ms finish on the first active frame, which also avoids dividing by
			// a zero duration.
			if (Duration.TotalMilliseconds < 1)
			{
				Position = 1;
			}
			else
			{
				// Progress is the elapsed fraction of the duration. For example, a 300 ms
				// animation at 16.7 ms per frame gains about 0.056 per frame and ends after about
				// 18 frames.
				Position += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / Duration.TotalMilliseconds) * AnimationSpeed;
			}
		    if (Position >= 1)
			{
				Position = 1;
				complete = true;
			}

			switch (EaseFunction)
			{
				case MelneLor.Animations.EaseFunction.SmoothStep: EasedPosition = MathHelper.SmoothStep(0, 1, Position); break;
				case MelneLor.Animations.EaseFunction.Lerp: EasedPosition = Position; break;
				case MelneLor.Animations.EaseFunction.Bounce: EasedPosition = (float)EaseHelper.Bounce(Position); break;
				case MelneLor.Animations.EaseFunction.Elastic: EasedPosition = (float)EaseHelper.Elastic(Position); break;
				case MelneLor.Animations.EaseFunction.Exponential: EasedPosition = (float)EaseHelper.Exponential(Position); break;
				case MelneLor.Animations.EaseFunction.Back: EasedPosition = (float)EaseHelper.Back(Position); break;
			}
			
			// Animate runs before Complete is raised, so handlers already see the final value
			// applied.
			Animate();

			if (complete && Complete != null) 
				Complete(this, new EventArgs());
			return complete;
		}

		// Each animation should override this
		protected virtual void Animate()
		{
		}
	}
}

/*
 * FloatAnimation smoothly changes a single value using SmoothStep on the raw Position. It ignores
 * EaseFunction, and CurrentValue holds the start value until the first Update.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
	public class FloatAnimation : Animation
	{
		public float CurrentValue { get; private set; }

		private readonly float _start;
		private readonly float _end;

		public FloatAnimation(ControlBasedScreen screen, System.TimeSpan duration, float start, float end)
			: base(screen, duration)
		{
			_start = start;
			_end = end;
			CurrentValue = _start;
		}

		protected override void Animate()
		{
			base.Animate();
			CurrentValue = MathHelper.SmoothStep(_start, _end, Position);
		}
	}
}

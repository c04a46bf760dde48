/*
 * ControlScaleAnimation lerps the Scale of an IScalable between two values with EasedPosition.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
	public class ControlScaleAnimation : Animation
	{
		private readonly float _start;
		private readonly float _end;
		private readonly IScalable _control;

		/// <summary>
		/// The control must also be a Control, since its Screen is reached through a cast. Any
		/// other IScalable throws at construction.
		/// </summary>
		public ControlScaleAnimation(IScalable control, TimeSpan duration, float startScale, float endScale) : base(((Control)control).Screen, duration)
		{
			_start = startScale;
			_end = endScale;
			_control = control;
		}

		public override void Start()
		{
			base.Start();

			// During a delay, the start scale is set straight away. Without a delay, the first
			// Update applies the eased scale directly.
			if (Delay > TimeSpan.Zero)
			{
				_control.Scale = _start;
			}
		}

		protected override void Animate()
		{
			base.Animate();
			_control.Scale = MathHelper.Lerp(_start, _end, EasedPosition);
		}
	}
}

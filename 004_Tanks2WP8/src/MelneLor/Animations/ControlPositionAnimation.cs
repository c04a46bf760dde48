/*
 * ControlPositionAnimation drives a control's scroll offset with the vector values interpolated by
 * VectorAnimation. Each time Start or Animate runs, it copies CurrentPosition to the control.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
	public class ControlPositionAnimation : VectorAnimation
	{
		private readonly Control _control;

		public ControlPositionAnimation(Control control, TimeSpan duration, Vector2 startInVixels, Vector2 endInVixels) : base(control.Screen, duration, startInVixels, endInVixels)
		{
			_control = control;
		}

		public override void Start()
		{
			base.Start();
			// The current position is applied at once rather than waiting for the first Update.
			_control.ScrollOffsetInVixels = CurrentPosition;
		}

		public void Offset(Vector2 offset)
		{
			// This moves the end point, which is held by VectorAnimation, by the given offset.
			_end += offset;
		}

		protected override void Animate()
		{
			base.Animate();
			_control.ScrollOffsetInVixels = CurrentPosition;
		}
	}
}

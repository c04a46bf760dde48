/*
 * ControlSizeAnimaion drives a control's width and height from the X and Y of the vector
 * interpolated by VectorAnimation. It applies them at Start and again on each Animate.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
	public class ControlSizeAnimaion : VectorAnimation
	{
		private readonly Control _control;

		public ControlSizeAnimaion(Control control, TimeSpan duration, Vector2 startInVixels, Vector2 endInVixels) : base(control.Screen, duration, startInVixels, endInVixels)
		{
			_control = control;
		}

		public override void Start()
		{
			base.Start();
			// The current size is applied at once rather than waiting for the first Update.
			_control.WidthInVixels = CurrentPosition.X;
			_control.HeightInVixels = CurrentPosition.Y;
		}

		public void Offset(Vector2 offset)
		{
			// This grows or shrinks the target end size, held by VectorAnimation, by the given
			// offset.
			_end += offset;
		}

		protected override void Animate()
		{
			base.Animate();
			_control.WidthInVixels = CurrentPosition.X;
			_control.HeightInVixels = CurrentPosition.Y;
		}
	}
}

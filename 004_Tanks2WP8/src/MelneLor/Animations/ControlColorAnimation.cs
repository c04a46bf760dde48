/*
 * ControlColorAnimation fades a control's color, along with each entry in its Children, from start
 * to end. It uses ColorHelper.Lerp on the raw Position.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2WP8.GameUI;

namespace MelneLor.Animations
{
	public class ControlColorAnimation : Animation
	{
		private readonly Color _start;
		private readonly Color _end;
		private readonly Control _control;

		public ControlColorAnimation(Control control, System.TimeSpan duration, Color start, Color end) : base(control.Screen, duration)
		{
			_start = start;
			_end = end;
			_control = control;
		    // The start color is applied when the animation is built, not at Start. This means it
		    // shows even while a Delay is waiting.
		    _control.Color = _start;
		    foreach (var child in _control.Children)
			{
				child.Color = _start;
			}
		}
		protected override void Animate()
		{
			base.Animate();
            _control.Color = ColorHelper.Lerp(_start, _end, Position);

			foreach (var child in _control.Children)
			{
				// The children copy the parent's value, so all of them stay the same color as the
				// control.
				child.Color = _control.Color;
			}
		}
	}
}

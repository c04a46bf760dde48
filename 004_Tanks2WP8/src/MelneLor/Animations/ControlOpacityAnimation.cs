/*
 * ControlOpacityAnimation fades a control and its Children by lerping between two opacities with
 * EasedPosition.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
	public class ControlOpacityAnimation : Animation
	{
		private readonly float _start;
		private readonly float _end;
		private readonly Control _control;

		public ControlOpacityAnimation(Control control, System.TimeSpan duration, float start, float end) : base(control.Screen, duration)
		{
			_start = start;
			_end = end;
			_control = control;

			// Only the children are set to the start opacity here. The control itself keeps its
			// current opacity until the first Update.
			foreach (var child in _control.Children)
			{
				child.Opacity = _start;
			}

			// This handler is added in the constructor, so it runs before any Complete handler a
			// caller adds later. It then pins the control to exactly _end after the last frame.
			Complete += ((s, e) =>
				{
					_control.Opacity = _end;
				});
		}
		protected override void Animate()
		{
			base.Animate();
			_control.Opacity = MathHelper.Lerp(_start, _end, EasedPosition);

			foreach (var child in _control.Children)
			{
				child.Opacity = _control.Opacity;
			}
		}
	}
}

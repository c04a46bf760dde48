/*
 * SpriteControlClipAnimation lerps each of a sprite control's clip rectangle fields with
 * EasedPosition. It assigns a new truncated Rectangle every frame, and the clip stays as it was
 * until the first Update.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
	public class SpriteControlClipAnimation : Animation
	{
		private readonly Rectangle _start;
		private readonly Rectangle _end;
		private readonly SpriteControl _control;

		public SpriteControlClipAnimation(SpriteControl control, System.TimeSpan duration, Rectangle start, Rectangle end) : base(control.Screen, duration)
		{
			_start = start;
			_end = end;

			_control = control;
		}
		protected override void Animate()
		{
			base.Animate();
			_control.Clip = new Rectangle((int)MathHelper.Lerp(_start.X, _end.X, EasedPosition), (int)MathHelper.Lerp(_start.Y, _end.Y, EasedPosition), (int)MathHelper.Lerp(_start.Width , _end.Width , EasedPosition), (int)MathHelper.Lerp(_start.Height, _end.Height, EasedPosition));
		}
	}
}

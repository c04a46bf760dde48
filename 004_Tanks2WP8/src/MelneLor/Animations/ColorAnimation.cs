/*
 * ColorAnimation interpolates a color in straight lines per channel using the raw Position. It
 * ignores the EaseFunction setting.
 */
using Microsoft.Xna.Framework;

namespace MelneLor.Animations
{
	public class ColorAnimation : Animation
	{
		public Color CurrentColor { get; private set; }

		private readonly Color _start;
		private readonly Color _end;

		public ColorAnimation(Controls.ControlBasedScreen screen, System.TimeSpan duration, Color start, Color end) : base(screen, duration)
		{
			_start = start;
			_end = end;
			CurrentColor = _start;
		}

		protected override void Animate()
		{
			base.Animate();
			// The byte cast truncates. For example, 0 to 255 at Position 0.5 gives 127.5, which
			// becomes 127.
			var r = (byte)MathHelper.Lerp(_start.R, _end.R, Position);
			var g = (byte)MathHelper.Lerp(_start.G, _end.G, Position);
			var b = (byte)MathHelper.Lerp(_start.B, _end.B, Position);

			// Only red, green and blue are interpolated. The three-argument Color constructor
			// gives full alpha.
			CurrentColor = new Color(r, g, b);
		}
	}
}

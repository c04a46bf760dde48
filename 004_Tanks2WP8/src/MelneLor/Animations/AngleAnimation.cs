/*
 * AngleAnimation turns an angle from one heading to another along the shorter way round the
 * circle. Its time is scaled from the time given for a full turn. The constructor picks the
 * direction and sets Duration. Each Animate then eases between the two stored angles and wraps the
 * result back into [-π, π].
 */
using System;
using Microsoft.Xna.Framework;

namespace MelneLor.Animations
{
	public class AngleAnimation : Animation
	{
		public float CurrentAngle { get; private set; }

		private readonly float _from;
		private readonly float _to;
		
		public AngleAnimation(Controls.ControlBasedScreen screen, float from, float to, TimeSpan durationForFullRotation)
			: base(screen, durationForFullRotation)
		{	
			// Select the shortest direction
			_from = MathHelper.WrapAngle(from);
			_to = MathHelper.WrapAngle(to);

			// When the gap is more than π, one end is moved up by 2π so the plain interpolation
			// takes the short way. For example, from 3 and to -3 would sweep 6 rad. Raising to to
			// 3.283 makes it 0.283 rad instead.
			if (_to >= _from && _to - _from <= MathHelper.Pi) 
			{
			} 
			else if (_from > _to && _from - _to < MathHelper.Pi)
			{
			}
			else if (_from + MathHelper.TwoPi > _to && _from + MathHelper.TwoPi < MathHelper.TwoPi)
				_from += MathHelper.TwoPi;
			else
			    _to += MathHelper.TwoPi;

            // For example, a quarter turn (π/2) with a two-second full rotation gives 0.5 s.
            Duration = TimeSpan.FromSeconds(Math.Abs(_from - _to)/MathHelper.TwoPi*durationForFullRotation.TotalSeconds);
            CurrentAngle = MathHelper.WrapAngle(_from);
		}

		protected override void Animate()
		{
			base.Animate();
			// SmoothStep uses the raw Position, not EasedPosition, so the EaseFunction setting has
			// no effect here.
			CurrentAngle = MathHelper.WrapAngle(MathHelper.SmoothStep(_from, _to, Position));
		}
	}
}

/*
 * EaseHelper maps a progress t in [0, 1] to an ease-out curve that runs from 0 to 1, with begin 0,
 * change 1 and duration 1. Bounce, Elastic and Back move outside the straight path on the way
 * there.
 */
using System;

namespace MelneLor.Animations
{
	public static class EaseHelper
	{
		public static double Bounce(double t)
		{
			double b = 0;
			double c = 1;
			double d = 1;
			// The bounce is made of four parabolic arcs. Each arc ends lower than the one before,
			// and the last one reaches exactly 1 at t = 1.
			if ((t /= d) < (1 / 2.75))
				{
					return c * (7.5625 * t * t) + b;
				}
				else if (t < (2 / 2.75))
				{
					return c * (7.5625 * (t -= (1.5 / 2.75)) * t + .75) + b;
				}
				else if (t < (2.5 / 2.75))
				{
					return c * (7.5625 * (t -= (2.25 / 2.75)) * t + .9375) + b;
				}
				else
				{
					return c * (7.5625 * (t -= (2.625 / 2.75)) * t + .984375) + b;
				}
		}

		public static double Elastic(double t)
		{
		   double b = 0;
		   double c = 1;
		   double d = 1;
			if ((t /= d) == 1)
				return b + c;
			double p = d * .3;
			// With a equal to a quarter period, the sine phase at t = 0 is -π/2. The result then
			// starts at 0 before the decaying oscillation settles at 1.
			double a = p / 4.0;
			
			return c * Math.Pow(2, -10 * t) * Math.Sin((t * d - a) * (2 * Math.PI) / p) + c + b;
		}

		public static double Exponential(double t)
		{
		   double b = 0;
		   double c = 1;
		   double d = 1;
			// The t == 1 case returns exactly 1, because the formula alone gives 1 - 2^-10, about
			// 0.999.
			return (t == d) ?
				b + c :
				c * (-Math.Pow(2, -10 * t / d) + 1) + b;
		}

		public static double Back(double t)
		{
		   double b = 0;
		   double c = 1;
		   double d = 1;
			const double s = 1.70158;
			// After shifting t to t - 1, the cubic gives 0 at the start and 1 at the end. The
			// constant s makes it overshoot above 1 just before it settles.
			return c * ((t = t / d - 1) * t * ((s + 1) * t + s) + 1) + b;
		}
	}
}

/*
 * Interpolates a 2D vector between start and end over a duration, exposing the result as
 * CurrentPosition.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
    public class VectorAnimation : Animation
    {
        protected Vector2 _start;

        protected Vector2 _end;

        public VectorAnimation(ControlBasedScreen screen, TimeSpan duration, Vector2 start, Vector2 end) : base(screen, duration)
        {
            _start = start;
            _end = end;
            // Readers see the start value before the first Animate call.
            CurrentPosition = _start;
        }

        public Vector2 CurrentPosition { get; private set; }

        protected override void Animate()
        {
            base.Animate();
            // Each axis is interpolated by the eased progress; start (0,0), end (100,50) at 0.5
            // gives (50,25).
            var result = new Vector2(MathHelper.Lerp(_start.X, _end.X, EasedPosition),
                                 MathHelper.Lerp(_start.Y, _end.Y, EasedPosition));

            CurrentPosition = result;
        }
    }
}

/*
 * Rotates a control by setting its Angle to a linear blend of the start and end angles, weighted
 * by the eased progress the base Animation reports on each Animate call.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace MelneLor.Animations
{
    public class ControlAngleAnimation : Animation
    {
        private readonly float _start;
        private readonly float _end;
        private readonly IScalable _control;

        public ControlAngleAnimation(IScalable control, TimeSpan duration, float startAngle, float endAngle) : base(((Control)control).Screen, duration)
        {
            _start = startAngle;
            _end = endAngle;
            _control = control;
        }

        public override void Start()
        {
            base.Start();

            // With a delay, the start angle is applied at once, so the control holds it while
            // waiting instead of keeping its previous angle.
            if (Delay > TimeSpan.Zero)
                _control.Angle = _start;
        }

        protected override void Animate()
        {
            base.Animate();

            _control.Angle = MathHelper.Lerp(_start, _end, EasedPosition);
        }
    }
}

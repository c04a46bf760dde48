/*
 * Sets a control's visibility as an animation with zero duration on the control's screen; Animate
 * assigns the stored flag.
 */
using System;
using MelneLor.Controls;

namespace MelneLor.Animations
{
    public class SetVisibilityAnimation:Animation
    {
        #region Fields

        private readonly Control _control;

        private readonly bool _visible;

        #endregion



        public SetVisibilityAnimation(Control control,bool visible) : base(control.Screen,TimeSpan.Zero)
        {
            _visible = visible;
            _control = control;
        }


        /// <summary>
        /// Assigns the flag directly, so there is no gradual fade.
        /// </summary>
        protected override void Animate()
        {
            _control.IsVisible = _visible;
        }
    }
}

/*
 * Removes a control from the visual tree as an instant animation: Start performs the removal and
 * raises Complete immediately, with no timing or per-frame work.
 */
using System;
using MelneLor.Controls;

namespace MelneLor.Animations
{
    public class RemoveControlAnimation : IAnimation
    {
        private readonly Control _control;

        public RemoveControlAnimation(Control control)
        {
            _control = control;
        }

        public event EventHandler Complete;


        public void Start()
        {
            _control.RemoveFromVisualTree();

            if (Complete!=null)
            {
                Complete(this, new EventArgs());
            }
        }
    }
}

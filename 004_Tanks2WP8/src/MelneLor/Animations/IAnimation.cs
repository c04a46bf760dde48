/*
 * Contract with a Start method and a Complete event that implementers raise.
 */
using System;

namespace MelneLor.Animations
{
    public interface IAnimation
    {
        void Start();

        event EventHandler Complete;
    }
}

using System;
using Microsoft.Xna.Framework;

namespace MelneLor.Controls
{
    /// <summary>
    /// Click data: the frame time of the click, read for double-tap timing.
    /// </summary>
    public class TimedEventArgs : EventArgs
    {
        public GameTime GameTime { get; set; }
    }
}

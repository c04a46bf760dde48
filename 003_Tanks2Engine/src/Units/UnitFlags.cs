/*
 * Per-unit state bits that combine by bitwise OR.
 */
using System;

namespace Tanks2Engine.Units
{
    [Flags]
    public enum UnitFlags
    {
        None                = 0x0000,
        Magnetized          = 0x0001,
        Hover               = 0x0002,
        Defending           = 0x0004,
        /// <summary>
        /// These two are masks, not states: ClearAtEndFlags equals 0x0003.
        /// </summary>
        ClearAtStartFlags   = Defending,
        ClearAtEndFlags     = Magnetized | Hover
    }
}

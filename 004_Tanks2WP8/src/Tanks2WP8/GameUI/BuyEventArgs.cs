/*
 * Carries the unit type that a buy event refers to, set once at construction.
 */
using System;
using Tanks2Engine.Units;

namespace Tanks2WP8.GameUI
{
    public class BuyEventArgs : EventArgs
    {
        public BuyEventArgs(UnitType type)
        {
            UnitType = type;
        }

        public UnitType UnitType { get; private set; }
    }
}

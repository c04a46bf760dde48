/*
 * One unit, holding its type, an int owner, a position, hit points, a Guid id and an int of flags.
 * If Type is never set, it reads as Scout.
 */
using System;

namespace NetworkTypes
{
    public class Unit
    {
        public Unit() { }
        public UnitType Type { get; set; }
        public int Owner { get; set; }
        public MapPosition Position { get; set; }
        public int Hp { get; set; }
        public Guid Id { get; set; }
        public int Flags { get; set; }
    }
}

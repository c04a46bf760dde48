namespace Tanks2Engine.Units
{
    using System;
    using Tanks2Engine.Config;
    using Tanks2Engine.Maps;

    /// <summary>
    /// A unit on the map. Owner is the player index, or -1 for walls. NetworkTypeConversion turns
    /// it into NetworkTypes.Unit, the form the game state is sent in, and back.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// A new unit has its own id and full health.
        /// </summary>
        public Unit(UnitType type, int owner)
        {
            Type = type;
            Owner = owner;
            Id = Guid.NewGuid();
            Hp = GameConfig.Instance.InitialUnitHp;
        }

        public UnitType Type { get; private set; }

        public int Owner { get; private set; }

        public MapPosition Position { get; set; }

        public int Hp { get; set; }

        public Guid Id { get; set; }

        public UnitFlags Flags { get; set; }

        /// <summary>
        /// The copy keeps the same Id.
        /// </summary>
        public Unit Clone()
        {
            return (Unit)MemberwiseClone();
        }
    }
}

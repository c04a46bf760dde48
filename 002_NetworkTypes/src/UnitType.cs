/*
 * Unit kinds, numbered from 0 in the order they are declared.
 */
namespace NetworkTypes
{
    public enum UnitType
    {
        Scout,
        Tank,
        ThunderArtillery,
        Javelin,
        FlakCannon,
        Bomber,
        Mech,
        Medic,
        DroneSwarm,
        MDV,
        Commando,
        Wall,
        /// <summary>
        /// NumTypes equals 12, the number of members before it, and stays equal to that count only
        /// if new kinds are added above it.
        /// </summary>
        NumTypes
    }
}

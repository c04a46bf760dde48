/*
 * Unit kinds numbered from zero; All and None are negative.
 */
namespace Tanks2Engine.Units
{
    public enum UnitType
    {
        All = -2,
        None = -1,
        Scout = 0,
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
        /// Equals 12, the count of types from Scout to Wall.
        /// </summary>
        NumTypes
    }
}

namespace Tanks2Engine.Maps
{
    /// <summary>
    /// Kinds of map tile, in the order of the letters Map parses (F R P M W D C L I). The values
    /// index the terrain defense table in CombatLogic, so there are exactly nine of them.
    /// </summary>
    public enum TerrainType
    {
        Forest,
        Roads,
        Plains,
        Mountains,
        Water,
        Desert,
        City,
        Barracks,
        Wall
    }
}

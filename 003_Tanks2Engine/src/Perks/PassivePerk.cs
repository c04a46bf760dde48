namespace Tanks2Engine.Perks
{
    /// <summary>
    /// Travels as an int; same layout as ActivePerk: None, the seven perks 1..7, then All.
    /// </summary>
    public enum PassivePerk
    {
        None,
        Berserk,
        Shield,
        DoubleDown,
        PowerBoost,
        Critical,
        Banker,
        SpeedBoost,
        All
    }
}

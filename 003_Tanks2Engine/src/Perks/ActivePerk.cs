namespace Tanks2Engine.Perks
{
    /// <summary>
    /// Travels as an int. None is the default of fresh stats, the seven perks are 1..7 (the AI
    /// draws them with Next(1, 8)) and All lies outside that range.
    /// </summary>
    public enum ActivePerk
    {
        None,
        Heal,
        Magnet,
        Hover,
        Charge,
        DoubleDamage,
        DeepStrike,
        AirStrike,
        All
    }
}

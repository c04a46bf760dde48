namespace Tanks2Engine.Earnables
{
    /// <summary>
    /// Permanent unlocks. Travels as an int and is cached in the settings; NoDurable (0) is the
    /// value of items that unlock nothing.
    /// </summary>
    public enum DurablePurchase
    {
        NoDurable,
        AdRemoved,
        CamoUnits,
        XpBoost
    }
}

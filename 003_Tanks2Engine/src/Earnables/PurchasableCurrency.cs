namespace Tanks2Engine.Earnables
{
    /// <summary>
    /// Coins are spent in game; Cents are real money.
    /// </summary>
    public enum PurchasableCurrency
    {
        Coins,
        Cents
    }
}

namespace Tanks2Engine.Earnables
{
    /// <summary>
    /// Items of the store; each has an entry in PurchasableInfo.
    /// </summary>
    public enum Purchasable
    {
        BoostPower,
        PlayTurnForMe,
        RedoTurn,
        Taunt,
        TurnOffAds,
        CamoUnits,
        EarnXpFaster,
        GoldCoins,
        MysteryBox,
        GoldBar,
        GoldChest,
        GoldTreasure
    }
}

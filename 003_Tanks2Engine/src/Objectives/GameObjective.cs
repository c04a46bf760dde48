namespace Tanks2Engine.Objectives
{
    /// <summary>
    /// Travels as an int in PlayerStats.ObjectivesEarned, so keep this order.
    /// </summary>
    public enum GameObjective
    {
        WinGame,
        LoseGame,
        BeatOpponent,
        WinWithMoreCities,
        CaptureCities,
        FillRow,
        FillMap,
        Destroy,
        EarnCoins,
        EarnPower,
        MultiCapture,
        CreateBases
    }
}

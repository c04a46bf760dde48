namespace Tanks2Engine.Game
{
    /// <summary>
    /// Travels as an int, so the numbers equal NetworkTypes.GameStatus. Player1 is index 0.
    /// </summary>
    public enum GameStatus
    {
        InProgress,
        Player1Won,
        Player1Resigned,
        Player2Won,
        Player2Resigned
    }
}

namespace NetworkTypes
{
    /// <summary>
    /// Values are sent as ints, so keep this order.
    /// </summary>
    public enum GameStatus
    {
        InProgress,
        Player1Won,
        Player1Resigned,
        Player2Won,
        Player2Resigned,

        // The names the client uses for the same numbers.
        Ongoing = InProgress,
        WinPlayer1 = Player1Won,
        WinPlayer2 = Player2Won
    }
}

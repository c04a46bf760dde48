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
        Player2Resigned
    }
}

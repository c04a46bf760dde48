namespace Tanks2Engine.Players
{
    /// <summary>
    /// The player at this device; its value is its player index.
    /// </summary>
    public enum PlayerType
    {
        Local
    }
}

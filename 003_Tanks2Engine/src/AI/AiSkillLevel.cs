namespace Tanks2Engine.AI
{
    /// <summary>
    /// Saved as an int with local games, so keep this order.
    /// </summary>
    public enum AiSkillLevel
    {
        Easy,
        Normal,
        Hard,
        Insane
    }
}

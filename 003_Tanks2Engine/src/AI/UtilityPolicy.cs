namespace Tanks2Engine.AI
{
    /// <summary>
    /// Top1 takes the best item; Top3 draws one of the best three, weighted by squared utility.
    /// </summary>
    public enum UtilityPolicy
    {
        Top1,
        Top3
    }
}

/*
 * Platforms numbered 0 to 5 in declared order; reordering the members changes their numeric
 * values.
 */
namespace NetworkTypes
{
    public enum OsPlatform
    {
        Unknown,
        WindowsPhone8,
        iOS,
        Android,
        WindowsStore,
        Amazon
    }
}

/*
 * Three notification kinds, numbered 0 to 2 in the order they are declared.
 */
namespace NetworkTypes
{
    public enum NotificationType
    {
        Toast,
        Tile,
        Raw
    }
}

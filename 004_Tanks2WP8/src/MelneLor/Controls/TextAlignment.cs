/*
 * Two alignment choices, Left and Center; Left is the default value.
 */
namespace MelneLor.Controls
{
    public enum TextAlignment
    {
        Left,
        Center
    }
}

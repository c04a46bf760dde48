/*
 * Overlay tint choices; None is zero, so an unset value means no tint.
 */
namespace Tanks2WP8.GameUI
{
    public enum OverlayColor
    {
        None,
        Green,
        Red
    }
}

/*
 * Handle to a native text box. Its size and position are given in vixel units, and it offers text,
 * visibility and removal from the visual tree.
 */
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Platform
{
    public interface IPlatformTextBox
    {
        string Text { get; set; }

        void RemoveFromVisualTree();

        int WidthInVixels { get; set; }
        int HeightInVixels { get; set; }
        Vector2 PositionInVixels { get; set; }
        bool IsVisible { get; set; }
    }
}

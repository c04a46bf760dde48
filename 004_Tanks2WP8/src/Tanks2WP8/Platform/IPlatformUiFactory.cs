/*
 * Creates native text boxes and ad controls. It also supplies the orientation and back-buffer size
 * overrides that the Tanks2Game constructor reads.
 */
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Platform
{
    public interface IPlatformUiFactory
    {
        IPlatformTextBox CreateTextBox(bool isEmail);
        IPlatformAdControl CreateAdControl();

        DisplayOrientation OrientationOverride { get; }
        int WidthOverride { get; }
        int HeightOverride { get; }
    }
}

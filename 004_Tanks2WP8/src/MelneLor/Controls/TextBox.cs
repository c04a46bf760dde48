using Microsoft.Xna.Framework;
using Tanks2WP8.Platform;

namespace MelneLor.Controls
{
    /// <summary>
    /// Text entry: the platform's native text box, laid over the game where this control stands.
    /// Text, size and visibility go to the native box; its position follows the control.
    /// </summary>
    public class TextBox : Control
    {
        readonly IPlatformTextBox _textBox;

        public TextBox(ControlBasedScreen screen, Control parent, bool isEmail)
            : base(screen, parent)
        {
            _textBox = PlatformDependencies.UiFactory.CreateTextBox(isEmail);
        }

        public string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        public override float WidthInVixels
        {
            get { return base.WidthInVixels; }
            set
            {
                base.WidthInVixels = value;
                _textBox.WidthInVixels = (int)value;
            }
        }

        public override float HeightInVixels
        {
            get { return base.HeightInVixels; }
            set
            {
                base.HeightInVixels = value;
                _textBox.HeightInVixels = (int)value;
            }
        }

        public override bool IsVisible
        {
            get { return base.IsVisible; }
            set
            {
                base.IsVisible = value;
                // The base constructor sets this before the native box exists.
                if (_textBox != null)
                {
                    _textBox.IsVisible = value;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _textBox.PositionInVixels = ResolutionProvider.PixelToVixel(AbsolutePositionInPixels);
        }

        protected override void OnRemovedFromVisualTree()
        {
            _textBox.RemoveFromVisualTree();
        }
    }
}

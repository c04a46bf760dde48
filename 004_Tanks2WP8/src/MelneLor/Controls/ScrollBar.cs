/*
 * Drives a vertical scroll bar beside another control and keeps a thumb sprite's position in
 * proportion to that control's vertical scroll offset. The scrolled control's Scrolled event moves
 * the thumb. Dragging the bar moves the thumb and writes the offset back. Tapping above or below
 * the thumb pages the offset by 200 vixels. Offsets run from 0 at the top down to minus the
 * overflow, which is the scrollable height minus the visible height.
 */
using Microsoft.Xna.Framework;
using Tanks2WP8.Core.Sprites;

namespace MelneLor.Controls
{
    public class ScrollBar : Control
    {
        private readonly SpriteControl _thumb;
        private readonly Control _scrollableControl;

        public ScrollBar(Control parentControl, Control scrollableControl)
            : base(parentControl.Screen, parentControl)
        {
            _scrollableControl = scrollableControl;
            var sprite = SpriteSheet.GetSheet("Menus").GetSprite("Scrollbar");
            _thumb = new SpriteControl(Screen, this, sprite) { RelativePositionInVixels = new Vector2(10, 0) };
            WidthInVixels = 30;
            HeightInVixels = scrollableControl.HeightInVixels;

            _scrollableControl.Scrolled += (sender, args) =>
                {
                    // This maps the offset to a 0..1 fraction of the overflow. For example, with a
                    // scrollable height of 1000, a visible height of 400 and an offset of -300,
                    // the value is 0.5. On a 400-high bar with a 50-high thumb, the thumb then
                    // sits at Y 175.
                    var value = -_scrollableControl.ScrollOffsetInVixels.Y / 
                        (_scrollableControl.ScrollableSizeInVixels.Y - _scrollableControl.HeightInVixels);
                    _thumb.RelativePositionInVixels = new Vector2(_thumb.RelativePositionInVixels.X, value * (this.HeightInVixels - _thumb.HeightInVixels));
                };
        }

        public override void HandleFreeDrag(GameTime gameTime, Vector2 posInPixels, Vector2 deltaInPixels)
        {
            this.Screen.CaptureDrag(this);

            // The drag delta is converted from pixels to vixels, and the thumb is clamped to the
            // track, 0 to the bar height minus the thumb height.
            var newPosY = MathHelper.Clamp(_thumb.RelativePositionInVixels.Y + this.ResolutionProvider.PixelToVixel(deltaInPixels.Y), 0, HeightInVixels - _thumb.HeightInVixels);
            // The thumb's track fraction becomes the same fraction of the overflow, negated, as
            // the new offset.
            var value = newPosY / (HeightInVixels - _thumb.HeightInVixels);
            _scrollableControl.ScrollOffsetInVixels = new Vector2(_scrollableControl.ScrollOffsetInVixels.X, -value * (_scrollableControl.ScrollableSizeInVixels.Y - _scrollableControl.HeightInVixels));
        }

        public override bool HandleTap(GameTime gameTime, Vector2 posInPixels, bool isDoubleTap)
        {
            var posInVixels = this.ResolutionProvider.PixelToVixel(posInPixels.Y);
            var offset = 0f;
            // The tap position is compared with the thumb's span: -1 means the tap was above the
            // thumb and 1 means below it, while a tap on the thumb itself does nothing.
            if (posInVixels < _thumb.RelativePositionInVixels.Y)
                offset = -1;
            else if (posInVixels > _thumb.RelativePositionInVixels.Y + _thumb.HeightInVixels)
                offset = 1;

            if (offset != 0)
            {
                // A tap above the thumb gives offset -1, so Y rises by 200 toward 0. A tap below
                // lowers Y by 200. Either way Y is clamped to the range from minus the overflow to
                // 0.
                _scrollableControl.ScrollOffsetInVixels = new Vector2(_scrollableControl.ScrollOffsetInVixels.X,
                    MathHelper.Clamp(_scrollableControl.ScrollOffsetInVixels.Y - offset * 200,
                    -(_scrollableControl.ScrollableSizeInVixels.Y - _scrollableControl.HeightInVixels), 0));
            }

            // The tap counts as handled even when it lands on the thumb.
            return true;
        }
    }
}

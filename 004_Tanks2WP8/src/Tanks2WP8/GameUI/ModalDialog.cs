/*
 * Shows a modal dialog with an upper-cased title, word-wrapped body text and up to two buttons on
 * a nine-grid background that runs past both screen edges. Setting Text, Title or button texts
 * only stores values; UpdateLayout must be called afterwards to wrap text, place controls and size
 * the container. Shrinking the container is animated, while growing it is immediate.
 * SetRelativePosition animates the dialog vertically. Both kinds of animation set a shared flag
 * that blocks button events until the animation completes.
 */
using System;
using MelneLor.Animations;
using MelneLor.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Tanks2WP8.Menus;

namespace Tanks2WP8.GameUI
{
    public class ModalDialog : Control
    {
        public ModalDialog(ControlBasedScreen parentScreen)
            : base(parentScreen)
        {
            // The background is 50 vixels wider than the screen and shifted left by 25, so it
            // overhangs each side by 25 while the dialog's own width equals the screen width.
            _container = new NineGrid(parentScreen, this, Core.Sprites.SpriteSheet.GetSheet("Settings").GetSprite("ModalDialog"));
            _container.WidthInVixels = ResolutionProvider.SizeInVixels.X + 50;
            _container.RelativePositionInVixels = new Vector2(-25, 0);

            this.WidthInVixels = _container.WidthInVixels - 50;

            _text = string.Empty;

            _titleBlock = new TextBlock(parentScreen, _container, string.Empty, MelneLor.Misc.FontSize.Medium, Constants.UIConstants.TextColor);
            _textBlock = new TextBlock(parentScreen, _container, string.Empty, MelneLor.Misc.FontSize.Small, Constants.UIConstants.TextColor);
            _buttonPrimary = new StyledButton(parentScreen, _container, string.Empty, true);
            // Clicks that arrive during a move or resize animation are dropped, not queued.
            _buttonPrimary.Clicked += delegate(object s, TimedEventArgs e)
            {
                if (!_animationInProgress && PrimaryButtonClicked != null)
                {
                    PrimaryButtonClicked(s, e);
                }
            };
            _buttonSecondary = new StyledButton(parentScreen, _container, string.Empty, false);
            _buttonSecondary.Clicked += delegate(object s, TimedEventArgs e)
            {
                if (!_animationInProgress && SecondaryButtonClicked != null)
                {
                    SecondaryButtonClicked(s, e);
                }
            };
            // Initial layout with empty text, so the container starts at its minimal height.
            UpdateLayout(false);
        }

        private void CenterOnScreen()
        {
            SetRelativePosition(ResolutionProvider.SizeInVixels.Y / 2);
        }

        public void SetRelativePosition(float y)
        {

            // The animation moves from the current position to put the container's vertical centre
            // at y. For example, y 400, height 300 and current Y 100 give a delta of (0, 150); any
            // X offset is brought back to 0.
            var animation = new ControlPositionAnimation(
                this,
                TimeSpan.FromSeconds(0.5),
                Vector2.Zero,
                new Vector2(0, y - _container.HeightInVixels / 2) - RelativePositionInVixels);

            // On completion the offset accumulated in ScrollOffsetInVixels is folded into the
            // relative position and reset, so later moves start from a clean base.
            animation.Complete += delegate
            {
                _animationInProgress = false;

                this.RelativePositionInVixels += ScrollOffsetInVixels;
                ScrollOffsetInVixels = Vector2.Zero;
            };
            _animationInProgress = true;
            animation.Start();
        }

        public void UpdateLayout(bool centerOnResize = false)
        {

            // Content spans 80% of the screen and is centred. A 480-vixel-wide screen gives a
            // width of 384 and a left edge of 48.
            float maxWidthRatio = 0.8f;
            float shiftTopAmountVixels = 65;

            float containerWidthInVixels = maxWidthRatio * ResolutionProvider.SizeInVixels.X;
            float containerHeightInVixels=0;
            float leftXInVixels = (ResolutionProvider.SizeInVixels.X / 2) - (containerWidthInVixels / 2);

            _titleBlock.RelativePositionInVixels = new Vector2(leftXInVixels, shiftTopAmountVixels);

            // Wrapping uses 1.2 times the content width converted to pixels; this is where new
            // Text values become visible.
            _textBlock.Text = GameOptionHelpers.WrapText(
                Text,
                MelneLor.Misc.FontSize.Small,
                ResolutionProvider.VixelToPixel(containerWidthInVixels * 1.2f));

            _textBlock.RelativePositionInVixels = _titleBlock.RelativePositionInVixels +
                new Vector2(0, _titleBlock.HeightInVixels + 10);

                // Height with no buttons: text bottom plus the top margin plus 10.
                containerHeightInVixels = _textBlock.RelativePositionInVixels.Y + _textBlock.HeightInVixels + shiftTopAmountVixels + 10;

            // Buttons are placed only when the primary is visible. The secondary always sits 5
            // vixels to the right of the primary and is not repositioned if it is shown alone.
            if (_buttonPrimary.IsVisible)
            {
                _buttonPrimary.RelativePositionInVixels = new Vector2(leftXInVixels - 8, _textBlock.RelativePositionInVixels.Y +
                    _textBlock.HeightInVixels + 8 + (shiftTopAmountVixels / 2));
                if (_buttonSecondary.IsVisible)
                {
                    _buttonSecondary.RelativePositionInVixels = _buttonPrimary.RelativePositionInVixels + new Vector2(_buttonPrimary.WidthInVixels + 5, 0);
                }
                containerHeightInVixels = _buttonPrimary.RelativePositionInVixels.Y + _buttonPrimary.HeightInVixels + shiftTopAmountVixels;
            }

            // Only a shrink is animated, over 0.5 s. Growth or equal height is set immediately. In
            // the animated case, centring waits until the resize completes.
            if (containerHeightInVixels < _container.HeightInVixels)
            {
                var animation = new ControlSizeAnimaion(_container, TimeSpan.FromSeconds(0.5),
                    new Vector2(_container.WidthInVixels, _container.HeightInVixels),
                    new Vector2(_container.WidthInVixels, containerHeightInVixels));
                animation.Complete += delegate
                {
                    _animationInProgress = false;
                    this.HeightInVixels = _container.HeightInVixels;
                    if (centerOnResize)
                    {
                        CenterOnScreen();
                    }
                };
                _animationInProgress = true;
                animation.Start();
            }
            else
            {
                _container.HeightInVixels = containerHeightInVixels;
                this.HeightInVixels = _container.HeightInVixels;
                if (centerOnResize)
                {
                    CenterOnScreen();
                }
            }
        }

        public event EventHandler PrimaryButtonClicked;

        public string Title
        {
            get
            {
                return _titleBlock.Text;
            }
            set
            {
                // The getter returns this upper-cased form, not the original value.
                _titleBlock.Text = value.ToUpper();
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public string PrimaryButtonText
        {
            get
            {
                return _buttonPrimary.Text;
            }
            set
            {
                // Empty text hides the button. The value is upper-cased directly, so it must not
                // be null, unlike SecondaryButtonText, which maps null to empty.
                _buttonPrimary.Text = value.ToUpper();
                _buttonPrimary.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        public string SecondaryButtonText
        {
            get
            {
                return _buttonSecondary.Text;
            }
            set
            {
                _buttonSecondary.Text = value == null ? string.Empty : value.ToUpper();
                _buttonSecondary.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        public event EventHandler SecondaryButtonClicked;

        private string _text;

        private NineGrid _container;

        private TextBlock _titleBlock;
        private TextBlock _textBlock;
        private StyledButton _buttonPrimary;
        private StyledButton _buttonSecondary;
        /// <summary>
        /// Shared by position and size animations; whichever completes first clears it.
        /// </summary>
        private bool _animationInProgress = false;
    }
}

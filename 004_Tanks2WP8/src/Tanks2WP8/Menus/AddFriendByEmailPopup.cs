/*
 * Popover that asks for a friend's email address and passes the entered text to listeners of
 * Finish. Controls are laid out top to bottom, each placed from the previous one's position and
 * height, and the container height is derived from the last button. Clicking ADD clears any error,
 * shows the spinner and disables the button. If the input has no @, the spinner and button are
 * restored and an error is shown; otherwise Finish receives the lower-cased, trimmed address and
 * the popover closes.
 */
using MelneLor;
using MelneLor.Controls;
using MelneLor.Misc;
using System;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Tanks2Engine.Utilities;
using Tanks2Engine;
using Tanks2WP8.GameUI;
using Tanks2WP8.Constants;
using Tanks2WP8.Earnables;
using Tanks2Engine.Earnables;
using Tanks2WP8.Core;

namespace Tanks2WP8.Menus
{
    public class AddFriendByEmailPopup : PopoverControl
    {
        /// <summary>
        /// Raised with the lower-cased, trimmed address; the popup closes only when a handler is
        /// attached.
        /// </summary>
        public event EventHandler<string> Finish;

        private readonly SpinnerControl _loadingIcon;
        private readonly TextBlock _errorText;
        private readonly StyledButton _button;
        private readonly TextBox _emailBox;

        public AddFriendByEmailPopup(ControlBasedScreen parentScreen)
            : base(parentScreen, false)
        {
            Logger.Instance.LogEvent("GoToAddFriendByEmail");

            const int TITLE_Y = 55;

            // Keeps the base X position and fixes the popup's vertical position at 400 vixels.
            RelativePositionInVixels = new Vector2(RelativePositionInVixels.X, 400);
            var title = new TextBlock(parentScreen, this, "ADD FRIEND", FontSize.Medium, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(90, TITLE_Y) };

            var info = new TextBlock(parentScreen, this, GameOptionHelpers.WrapText("Enter your friend's email address:", FontSize.Small, ResolutionProvider.VixelToPixel(820)), FontSize.Small, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(93, title.RelativePositionInVixels.Y + title.HeightInVixels + 20) };

            _emailBox = new TextBox(parentScreen, this, true) { RelativePositionInVixels = new Vector2(90, info.RelativePositionInVixels.Y + info.HeightInVixels + 10) };
            _emailBox.WidthInVixels = 690;
            _emailBox.HeightInVixels = 96;
            
            _button = new StyledButton(parentScreen, this, "ADD", true)
            {
                RelativePositionInVixels = new Vector2(86, _emailBox.RelativePositionInVixels.Y + _emailBox.HeightInVixels + 40)
            };

            // The container ends 75 vixels below the button, which leaves padding at the bottom.
            _container.HeightInVixels = _button.RelativePositionInVixels.Y + _button.HeightInVixels + 75;

            // The handler uses _loadingIcon and _errorText, which are assigned later in this
            // constructor; this works because clicks can only happen after construction.
            _button.Clicked += (s, e) =>
            {
                HideError();
                _loadingIcon.IsVisible = true;
                _button.IsEnabled = false;

                // The only check is for an @ somewhere in the text; lower-casing does not change
                // that test.
                if (_emailBox.Text == null || !_emailBox.Text.ToLower().Contains("@"))
                {
                    ShowError("Please enter a valid email address");
                    _loadingIcon.IsVisible = false;
                    _button.IsEnabled = true;
                }
                else
                {
                    if (Finish != null)
                    {
                        Finish(this, _emailBox.Text.ToLower().Trim());
                        Close();
                    }
                }
            };

            // The error text and the spinner share a spot 20 vixels right of the button; the
            // spinner is centred vertically on the button, one vixel lower.
            _errorText = new TextBlock(parentScreen, this, string.Empty, FontSize.Small, UIConstants.TextColor);
            _errorText.RelativePositionInVixels = _button.RelativePositionInVixels + new Vector2(_button.WidthInVixels + 20, 11);
           
            _loadingIcon = new SpinnerControl(parentScreen, this, false);
            _loadingIcon.RelativePositionInVixels = new Vector2(_errorText.RelativePositionInVixels.X, 1 + _button.RelativePositionInVixels.Y + _button.HeightInVixels / 2 - _loadingIcon.HeightInVixels / 2);

            _loadingIcon.IsVisible = false;
        }

        private void ShowError(string error)
        {
            _errorText.Text = GameOptionHelpers.WrapText(error, FontSize.Small, ResolutionProvider.VixelToPixel(500));
        }

        private void HideError()
        {
            _errorText.Text = string.Empty;
        }

        public override void Close()
        {
            _emailBox.IsVisible = false;
            base.Close();
        }
    }
}

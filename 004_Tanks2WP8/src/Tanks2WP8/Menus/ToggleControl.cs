/*
 * A two-button ON/OFF switch. Each button's click asks SetState for its own value. SetState does
 * nothing when that value is already the state; otherwise it stores it, repaints both buttons
 * through ShowState and raises Changed. The constructor sets the initial state directly and paints
 * it, so no Changed is raised for it.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Controls;

namespace Tanks2WP8.Menus
{
    /// <summary>
    /// An ON / OFF switch for the settings page: two menu buttons side by side, the one matching
    /// the state drawn pressed. Tapping the other one flips the state and raises Changed.
    /// </summary>
    public class ToggleControl : Control
    {
        public event EventHandler Changed;

        private readonly MenuButton _onButton;
        private readonly MenuButton _offButton;

        public ToggleControl(ControlBasedScreen screen, Control parent, bool initialState)
            : base(screen, parent)
        {
            _onButton = new MenuButton(screen, this, "ON");
            _offButton = new MenuButton(screen, this, "OFF")
            {
                RelativePositionInVixels = new Vector2(_onButton.WidthInVixels + 10, 0)
            };
            _onButton.Clicked += (s, e) => SetState(true);
            _offButton.Clicked += (s, e) => SetState(false);

            // Width reaches the OFF button's right edge: with ON 100 vixels wide, OFF sits at 110
            // and the width is 110 plus OFF's width.
            WidthInVixels = _offButton.RelativePositionInVixels.X + _offButton.WidthInVixels;
            HeightInVixels = _onButton.HeightInVixels;

            State = initialState;
            ShowState();
        }

        public bool State { get; private set; }

        private void SetState(bool state)
        {
            if (state == State)
            {
                return;
            }

            State = state;
            ShowState();
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        private void ShowState()
        {
            // Exactly one button is drawn pressed: ON when State is true, OFF otherwise.
            _onButton.Type = State ? MenuButton.ButtonType.Pressed : MenuButton.ButtonType.Normal;
            _offButton.Type = State ? MenuButton.ButtonType.Normal : MenuButton.ButtonType.Pressed;
        }
    }
}

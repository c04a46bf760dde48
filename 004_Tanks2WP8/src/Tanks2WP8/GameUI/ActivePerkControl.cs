/*
 * Shows a player's active perk as a layered HUD button whose charge is drawn by a mask that
 * shrinks from the bottom to reveal the coloured fill underneath. UpdatePower stores the new power
 * value and animates the mask's clip rectangle from its current height to one that matches
 * PowerPercent, which is power divided by the perk's cost. Once the charge reaches the cost,
 * Update pulses the fill and icon and spins two copies of an effect sprite in opposite directions;
 * below full charge it hides the effects and resets the opacities. IsUsable shows or hides a
 * separate dimming mask, independent of the charge. Clicks on the inner button sprite are passed
 * on to this control's own click handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Perks;
using Microsoft.Xna.Framework;

namespace Tanks2WP8.GameUI
{
    public class ActivePerkControl : Control
    {
        #region Fields
        bool _usable;
        SpriteControl _button;
        SpriteControl _buttonMask;
        SpriteControl _buttonIcon;
        SpriteControl _buttonFill;
        SpriteControl _buttonFillEffect;
        SpriteControl _buttonFillEffect2;
        SpriteControl _buttonDisabledMask;
        /// <summary>
        /// The last value passed to UpdatePower. PowerPercent divides it by the perk cost.
        /// </summary>
        int _powerAmount;
        int _playerIndex;
        readonly PlayerStats _playerStats;
        #endregion
        #region Constructors
        public ActivePerkControl(ControlBasedScreen screen, Control parent, PlayerStats playerStats, int playerIndex)
            : base(screen, parent)
        {
            _playerStats = playerStats;
            _playerIndex = playerIndex;
            SpriteSheet hudSheet = SpriteSheet.GetSheet("HUD");

            _button = new SpriteControl(screen, this, hudSheet.GetSprite("HUD_BottomDashboard_Button"));
            // The control is centred horizontally in its parent, 34 vixels down, and takes its
            // size from the button sprite.
            RelativePositionInVixels = new Vector2((parent.WidthInVixels - _button.WidthInVixels) / 2, 34);
            WidthInVixels = _button.WidthInVixels;
            HeightInVixels = _button.HeightInVixels;

            _buttonFill = new SpriteControl(screen, _button, hudSheet.GetSprite("HUD_BottomDashboard_ButtonFill"));
            _buttonFill.RelativePositionInVixels = new Vector2(10, 11);
            _buttonFill.Color = UIConstants.BlueColor;

            _buttonFillEffect = new SpriteControl(screen, _button, hudSheet.GetSprite("HUD_BottomDashboard_ButtonFillEffect"));
            _buttonFillEffect.RelativePositionInVixels =
                new Vector2((_button.WidthInVixels - _buttonFillEffect.WidthInVixels) / 2
                    , (_button.HeightInVixels - _buttonFillEffect.HeightInVixels) / 2);

            // This second copy of the effect sprite gets the same centred offset as the first.
            // Update rotates it in the opposite direction.
            _buttonFillEffect2 = new SpriteControl(screen, _button, hudSheet.GetSprite("HUD_BottomDashboard_ButtonFillEffect"));
            _buttonFillEffect2.RelativePositionInVixels =
                new Vector2((_button.WidthInVixels - _buttonFillEffect.WidthInVixels) / 2
                    , (_button.HeightInVixels - _buttonFillEffect.HeightInVixels) / 2);

            // This mask covers the fill. UpdatePower shortens its clip height so that more of the
            // fill shows as power builds up.
            _buttonMask = new SpriteControl(screen, _button, hudSheet.GetSprite("HUD_BottomDashboard_ButtonMask"));
            _buttonMask.RelativePositionInVixels = new Vector2(7, 7);

            // The icon comes from the UI info for the player's active perk. It is centred one
            // vixel above the middle, drawn at half opacity and scaled down by 1.3.
            _buttonIcon = new SpriteControl(screen, _button, PerkUiInfo.GetPerkUiInfo(playerStats.ActivePerk).Sprite);
            _buttonIcon.RelativePositionInVixels = new Vector2(
                (_button.WidthInVixels - _buttonIcon.WidthInVixels) / 2,
                (_button.HeightInVixels - _buttonIcon.HeightInVixels) / 2 - 1);
            _buttonIcon.Opacity = .5f;
            _buttonIcon.Scale /= 1.3f;

            // The disabled overlay reuses the mask sprite at the same offset, at 60% opacity. It
            // stays hidden until IsUsable is set to false.
            _buttonDisabledMask = new SpriteControl(screen, _button, hudSheet.GetSprite("HUD_BottomDashboard_ButtonMask"));
            _buttonDisabledMask.RelativePositionInVixels = new Vector2(7, 7);
            _buttonDisabledMask.Opacity = .6f;
            _buttonDisabledMask.IsVisible = false;

            // The inner sprite covers the whole control, so its clicks are forwarded to this
            // control's OnClick.
            _button.Clicked += delegate(Object sender, TimedEventArgs args)
            {
                OnClick(sender, args);
            };

            IsButton = true;

            // IsUsable is set last, after _buttonDisabledMask exists, so the setter can update the
            // overlay's visibility.
            IsUsable = true;
        }
        #endregion
        #region Properties
        public bool IsUsable
        {
            set
            {
                _usable = value;
                // Guards against assignment before the overlay has been created.
                if (_buttonDisabledMask != null)
                {
                    _buttonDisabledMask.IsVisible = !_usable;
                }
            }
            get
            {
                return _usable;
            }
        }
        #endregion
        #region Update
        /// <summary>
        /// Example with a cost of 100 and power going from 0 to 50: PowerPercent is 0.5, which
        /// scales to 0.46 and inverts to 0.54, so the mask keeps 54% of its height. Any charge
        /// below full is scaled by 0.92, so 99% still leaves about 9% of the mask; only full charge
        /// clips it to zero height. The animation lasts 0.008 seconds per point of change, clamped
        /// between 0.4 and 1 second: a change of 50 takes 0.4 s and a change of 100 takes 0.8 s.
        /// </summary>
        public void UpdatePower(int powerAmount)
        {
            float delta = Math.Abs(MathHelper.Distance(powerAmount, _powerAmount));
            _powerAmount = powerAmount;
            double powerPercent;
            if (PowerPercent < 1)
            {
                 powerPercent = PowerPercent * .92;
            }
            else
            {
                powerPercent = PowerPercent;
            }
            powerPercent = 1.0 - powerPercent;
            // On the first call the clip starts as the full mask, so the animation has a rectangle
            // to start from.
            if (_buttonMask.Clip == null)
            {
                _buttonMask.Clip = new Rectangle(0, 0, (int)ResolutionProvider.VixelToPixel(_buttonMask.WidthInVixels), (int)ResolutionProvider.VixelToPixel(_buttonMask.HeightInVixels));
            }
            Rectangle r = new Rectangle(0, 0, (int)ResolutionProvider.VixelToPixel(_buttonMask.WidthInVixels), (int)(ResolutionProvider.VixelToPixel(_buttonMask.HeightInVixels) * powerPercent));
            // Animates from the current clip to the new rectangle. The rectangle is anchored at
            // the top, so the mask shrinks upward from the bottom.
            new SpriteControlClipAnimation(_buttonMask,
                TimeSpan.FromSeconds(Math.Min(1,Math.Max(.4f, .008f * delta))), _buttonMask.Clip.GetValueOrDefault(), r).Start();
        }
        public override void Update(GameTime gameTime)
        {
            if (IsActive)
            {
                // While fully charged, the fill and icon opacity oscillates between 0.8 and 1.0
                // using sin(9t). The effects turn at 1.2 radians per second, in opposite
                // directions.
                _buttonFill.Opacity = _buttonIcon.Opacity = .9f + .1f * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 9);
                _buttonFillEffect.Angle = (float)gameTime.TotalGameTime.TotalSeconds * 1.2f;
                _buttonFillEffect2.Angle = (float)-gameTime.TotalGameTime.TotalSeconds * 1.2f;
                _buttonFillEffect2.IsVisible = _buttonFillEffect.IsVisible = true;
            }
            else
            {
                _buttonFillEffect2.IsVisible = _buttonFillEffect.IsVisible = false;
                _buttonIcon.Opacity = .5f;
                _buttonFill.Opacity = 1f;
            }
            base.Update(gameTime);
        }
        #endregion
        #region Properties
        /// <summary>
        /// A perk whose cost is 0 always reports 0, so IsActive never becomes true for it. Any
        /// other result is capped at 1.0.
        /// </summary>
        public double PowerPercent
        {
            get
            {
                int maxPower = ActivePerkInfo.GetCost(_playerStats.ActivePerk);
                if (maxPower == 0)
                {
                    return 0.0;
                }
                else
                {
                    return Math.Min(1.0, (double)_powerAmount / maxPower);
                }
            }
        }

        /// <summary>
        /// True once the stored power reaches the active perk's cost.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return PowerPercent >= 1.0;
            }
        }
        #endregion
    }
}

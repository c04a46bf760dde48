/*
 * Shows the barracks purchase popover. It holds a two-column grid of buy buttons for six fixed
 * unit types plus the current player's hero, a scale-animated highlight, and a drawn title.
 * AddBuyButton places each button from a shared slot counter and wires up its events. Clicking an
 * affordable unit closes the popover and raises UnitBought; clicking an info icon swaps this
 * popover for a perk popup until that popup closes.
 */
namespace Tanks2WP8.GameUI
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using MelneLor.Animations;
    using MelneLor.Controls;
    using MelneLor.Misc;
    using Tanks2Engine.Game;
    using Tanks2Engine.Units;
    using Tanks2Engine.Utilities;
    using Tanks2WP8.Constants;
    using Tanks2WP8.Core.Misc;
    using Tanks2WP8.Core.Sprites;
    using Tanks2WP8.Perks;

    public class BuyControl : PopoverControl
    {
        /// <summary>
        /// Kept so tutorial mode can highlight the Scout button, which always takes the first slot.
        /// </summary>
        private readonly BuyUnitControl _scoutUnitControl;
        private readonly FastRandom _random;
        private readonly SpriteFont _titleFont;
        private readonly TurnBuilder _turnBuilder;

        public BuyControl(ControlBasedScreen screen, TurnBuilder turnBuilder)
            : base(screen)
        {
            _turnBuilder = turnBuilder;
            _random = new FastRandom();

            //init the control
            var playerIndex = 0;
            // The counter is passed by ref so that each call takes the next slot. The order of
            // these calls therefore fixes each unit's place in the grid.
            _scoutUnitControl = AddBuyButton(UnitType.Scout, ref playerIndex);
            AddBuyButton(UnitType.Tank, ref playerIndex);
            AddBuyButton(UnitType.ThunderArtillery, ref playerIndex);
            AddBuyButton(UnitType.Javelin, ref playerIndex);
            AddBuyButton(UnitType.FlakCannon, ref playerIndex);
            AddBuyButton(UnitType.Bomber, ref playerIndex);

            var heroHighlight = new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover2").GetSprite("Buy_HeroHighlight"));
            heroHighlight.RelativePositionInVixels = new Vector2(66f, 602f);
            new ControlScaleAnimation(heroHighlight, TimeSpan.FromSeconds(0.6), .1f, 1f).Start();

            var heroLabelText = new TextBlock(screen, this, "HERO UNIT", FontSize.Small, UIConstants.TextColor);
            heroLabelText.RelativePositionInVixels = new Vector2(582f, 608f);
            // The hero takes slot 6, the left column at y 600, under the highlight at y 602. A
            // Scout hero is shown as Commando instead.
            this.AddBuyButton(turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer].HeroUnit == UnitType.Scout ? UnitType.Commando : turnBuilder.Game.PlayerStats[turnBuilder.CurrentPlayer].HeroUnit, ref playerIndex);
            this._titleFont = FontManager.Instance.GetFont(FontSize.Large);
        }

        /// <summary>
        /// Limits the popover to the scripted purchase: the close button is disabled, the Scout
        /// button is highlighted and the mask is hidden.
        /// </summary>
        public void EnterTutorialMode()
        {
            this._closeButton.IsEnabled = false;
            this._scoutUnitControl.Button.IsHighlighted = true;
            this._mask.IsVisible = false;
        }

        protected override void Draw(GameTime gameTime)
        {
            // Base drawing runs first so the title text lands on top of the popover art.
            base.Draw(gameTime);

            SpriteBatch spriteBatch = this.GameScreen.ScreenManager.SpriteBatch;
            spriteBatch.DrawString(this._titleFont, "BARRACKS", this.AbsolutePositionInPixels + Utilities.Floor(ResolutionProvider.VixelToPixel(new Vector2(78f, 44f))), UIConstants.TextColor);
        }

        /// <summary>
        /// Creates one buy button at slot index and then advances index. Slots alternate columns, x
        /// 63 for even and 470 for odd, with rows 150 apart starting at y 150. Slot 3 lands at
        /// (470, 300) and slot 5 at (470, 450).
        /// </summary>
        private BuyUnitControl AddBuyButton(UnitType unitType, ref int index)
        {
            bool canAfford = _turnBuilder.CanBuyUnitOfType(unitType);

            var buyUnitControl = new BuyUnitControl(this, unitType, canAfford, _turnBuilder.Game.PlayerStats[_turnBuilder.CurrentPlayer].Skin);
            buyUnitControl.RelativePositionInVixels = new Vector2((index % 2 == 0) ? 63f : 470f, (index / 2) * 150f + 150f);

            // Unaffordable units get no click handler, so tapping them cannot buy, but their info
            // icon still responds.
            if (canAfford)
            {
                buyUnitControl.UnitClicked += (s, e) => FireHandler(unitType);
            }

            buyUnitControl.InfoClicked += (s, e) =>
                {
                    // The popover is hidden rather than closed, so it reappears as it was when the
                    // perk popup's Closed event fires.
                    this.IsVisible = false;

                    PerkUiInfo info = PerkUiInfo.GetPerkUiInfo(unitType);
                    var popup = new PerkItemPopup(this.Screen, info, null);
                    popup.Closed += (se, es) => this.IsVisible = true;
                };

            index++;
            return buyUnitControl;
        }

        //- event -------------------------------------
        public event EventHandler<BuyEventArgs> UnitBought;

        /// <summary>
        /// Closes before notifying, so handlers run with the popover already dismissed. With no
        /// subscribers, nothing else happens.
        /// </summary>
        private void FireHandler(UnitType type)
        {
            this.Close();
            if (UnitBought != null)
            {
                UnitBought(this, new BuyEventArgs(type));
            }
        }
    }
}

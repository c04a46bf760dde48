/*
 * Shows the player's experience, level and coin totals in a menu header, each as text laid over a
 * sprite from the "Menus" sheet. The constructor builds the two sprites and three text blocks,
 * then fills them once. Update polls EarnableManager every frame and lays out a group again only
 * when its cached value has changed. UpdateXp and UpdateCoins measure the new text so that each
 * number stays aligned as its width changes.
 */
using Microsoft.Xna.Framework;
using MelneLor;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Earnables;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;

namespace Tanks2WP8.Menus
{
    public class MenuHeaderControl : Control
    {
        private readonly TextBlock _levelTextBlock;
        private readonly TextBlock _xpTextBlock;
        private readonly TextBlock _coinTextBlock;
        private readonly SpriteControl _xpSpriteControl;
        private readonly SpriteControl _coinsSpriteControl;
        /// <summary>
        /// Values last shown; Update compares against these so that text is rebuilt only on a
        /// change.
        /// </summary>
        private int _lastXp;
        private int _lastCoins;

        public MenuHeaderControl(ControlBasedScreen parentScreen)
            : this(parentScreen, null)
        {
        }

        public MenuHeaderControl(ControlBasedScreen parentScreen, Control parentControl)
            : base(parentScreen, parentControl)
        {
            SpriteSheet sheet = SpriteSheet.GetSheet("Menus");

            _xpSpriteControl = new SpriteControl(parentScreen, this, sheet.GetSprite("DashboardExperience"))
                                   {
                                       RelativePositionInVixels = new Vector2(5, 10)
                                   };

            _coinsSpriteControl = new SpriteControl(parentScreen, this, sheet.GetSprite("DashboardCoins"));
            // Right-aligns the coin sprite with a 5-vixel margin, which needs the sprite's own
            // width, so it is set after construction.
            _coinsSpriteControl.RelativePositionInVixels =
                new Vector2(
                    ResolutionProvider.SizeInVixels.X - _coinsSpriteControl.WidthInVixels - 5, 14);

            // Text blocks are children of the sprites, so their positions are relative to them;
            // the level text also sits on the XP sprite.
            _xpTextBlock = new TextBlock(parentScreen, _xpSpriteControl, "0", FontSize.Small, UIConstants.TextColor);
            _coinTextBlock = new TextBlock(parentScreen, _coinsSpriteControl, "0", FontSize.Small, UIConstants.TextColor);
            _levelTextBlock = new TextBlock(parentScreen, _xpSpriteControl, "0", FontSize.Medium, UIConstants.TextColor);

            // Needed even when the totals are 0: the cached fields start at 0, so Update would
            // never fill the level text.
            UpdateXp();
            UpdateCoins();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_lastXp != EarnableManager.Instance.Xp)
                UpdateXp();

            if (_lastCoins != EarnableManager.Instance.Coins)
                UpdateCoins();
        }

        public void UpdateXp()
        {
            // Cached first so the next Update sees a match.
            _lastXp = EarnableManager.Instance.Xp;
 
            var font = FontManager.Instance.GetFont(FontSize.Small);
            _xpTextBlock.Text = _lastXp.ToUIString();
            var sizeInv = font.MeasureStringInVixels(_xpTextBlock.Text, ResolutionProvider);
            // Right-aligns the number, whose right edge ends 90 vixels short of the sprite's right
            // edge, then centers it vertically and raises it 9.
            _xpTextBlock.RelativePositionInVixels = new Vector2(_xpSpriteControl.WidthInVixels - sizeInv.X - 90, _xpSpriteControl.HeightInVixels / 2f - 9 - sizeInv.Y / 2f);

            font = FontManager.Instance.GetFont(FontSize.Medium);
            _levelTextBlock.Text = LevelInfo.GetLevelBasedOnXp(_lastXp).ToUIString();
            sizeInv = font.MeasureStringInVixels(_levelTextBlock.Text, ResolutionProvider);
            // Centers the level horizontally on x = 90 inside the sprite and raises its vertical
            // center by 7.
            _levelTextBlock.RelativePositionInVixels = new Vector2(90 - sizeInv.X / 2f, (_xpSpriteControl.HeightInVixels - sizeInv.Y) / 2f - 7);
        }

        public void UpdateCoins()
        {
            _lastCoins = EarnableManager.Instance.Coins;

            var font = FontManager.Instance.GetFont(FontSize.Small);
            _coinTextBlock.Text = _lastCoins.ToUIString();
            var sizeInv = font.MeasureStringInVixels(_coinTextBlock.Text, ResolutionProvider);
            // Left edge fixed at 95, so only the vertical position depends on the measured text.
            _coinTextBlock.RelativePositionInVixels = new Vector2(95, (_coinsSpriteControl.HeightInVixels - sizeInv.Y) / 2f - 11);
        }

    }
}

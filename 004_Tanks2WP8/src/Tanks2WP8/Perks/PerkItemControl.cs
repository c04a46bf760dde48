/*
 * Builds one perk list tile. The background sprite is the "Enemy" tile when the perk is locked and
 * the "Player" tile otherwise, and the control takes that sprite's size. An upper-case title is
 * placed at x 190 and centred vertically. A locked perk also gets a lock icon and a "LEVEL n"
 * label near the right edge, and an optional icon is centred on a fixed point. Both the tile and
 * its background act as buttons.
 */
using Microsoft.Xna.Framework;
using MelneLor;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;

namespace Tanks2WP8.Perks
{
    public class PerkItemControl : Control
    {
        public PerkItemControl(ControlBasedScreen parentScreen, Control parentControl, string name, Sprite icon, int levelUnlocked, bool locked)
            : base(parentScreen, parentControl)
        {
            SpriteSheet barracksSheet = SpriteSheet.GetSheet("Barracks");
            SpriteSheet gameListSheet = SpriteSheet.GetSheet("GameList");
            
            SpriteControl backgroundControl = new SpriteControl(
                parentScreen, this, gameListSheet.GetSprite("GameItemTile" + (locked ? "Enemy" : "Player")));
            backgroundControl.IsButton = true;

            // Matching the background's size keeps every child position below relative to the
            // tile's bounds.
            WidthInVixels = backgroundControl.WidthInVixels;
            HeightInVixels = backgroundControl.HeightInVixels;

            var titleText = name.ToUpper();
            var titleTextSize = GameOptionHelpers.MeasureStringInVixels(
                FontManager.Instance.GetFont(FontSize.Medium),
                titleText, ResolutionProvider);

            TextBlock titleTextBlock = new TextBlock(
                parentScreen, this, titleText, FontSize.Medium, UIConstants.TextColor);
            // For example, a tile 120 high with text 40 high puts the title at y = 2 + (120 - 40)
            // / 2 = 42.
            titleTextBlock.RelativePositionInVixels = new Vector2(190f,
                2f + (backgroundControl.HeightInVixels - titleTextSize.Y)
                / 2f);

            if (locked)
            {
                SpriteControl lockedControl = new SpriteControl(
                    parentScreen, this, barracksSheet.GetSprite("BarracksTileLockIcon"));
                // The lock sits 205 vixels in from the right edge and the level label 160 in, so
                // the label starts 45 vixels to the right of the lock's left edge.
                lockedControl.RelativePositionInVixels =
                    new Vector2(
                        backgroundControl.WidthInVixels - 205f,
                        -2f + (backgroundControl.HeightInVixels - lockedControl.HeightInVixels)/2f);

                string levelUnlockedText = "LEVEL " + GameOptionHelpers.ToUIString(levelUnlocked);

                var levelUnlockedSize = GameOptionHelpers.MeasureStringInVixels(
                    FontManager.Instance.GetFont(FontSize.Small),
                    levelUnlockedText, ResolutionProvider);

                TextBlock levelUnlockedTextBlock = new TextBlock(
                    parentScreen, this, levelUnlockedText, FontSize.Small, UIConstants.TextColor);
                levelUnlockedTextBlock.RelativePositionInVixels = new Vector2(backgroundControl.WidthInVixels - 160f,
                    4f + (backgroundControl.HeightInVixels - levelUnlockedSize.Y)
                    / 2f);
            }

            // The icon's pixel size is converted to vixels and half of it subtracted, so a 60 by
            // 60 vixel icon is placed at (65, 64) and its centre lands on (95, 94).
            if (icon != null)
            {
                SpriteControl iconControl = new SpriteControl(parentScreen, this, icon);

                //Center icon on a fixed point of the tile
                iconControl.RelativePositionInVixels = new Vector2(95f, 94f) - 
                    new Vector2(ResolutionProvider.PixelToVixel(icon.WidthInPixels) / 2f, 
                    ResolutionProvider.PixelToVixel(icon.HeightInPixels) / 2f);
            }

            IsButton = true;
        }
    }
}

/*
 * Builds a popover scoreboard table that compares the local player with the opponent. The
 * constructor widens the popover and draws a heading and five row titles separated by horizontal
 * splitters. Two vertical splitters divide the rows into a "you" column and an opponent column.
 * Each column is then filled from turnBuilder.Game.PlayerStats with city points out of the total
 * needed to win, money, and hero, active perk and passive perk cards where these are set.
 * Everything is built once, in the constructor, and the container height is set at the end to fit
 * the rows.
 */
using Tanks2WP8.Core.Animations;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;
using Tanks2WP8.Perks;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Constants;
using Tanks2Engine.Config;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using System;

namespace Tanks2WP8.GameUI
{
    public class ScoreboardControl : PopoverControl
    {
        public ScoreboardControl(ControlBasedScreen screen, TurnBuilder turnBuilder, int playerIndex, string opponentName, bool isPlayerTurn, bool isAiOpponent)
            : base(screen, true)
        {
            // Adds the same 106 vixels that each horizontal splitter gets and that splittersX
            // assumes, so the table spans the widened popover. ResizeControl runs before any child
            // is placed.
            _container.WidthInVixels += 106;
            ResizeControl();

            var yourScore = new TextBlock(screen, this, "SCOREBOARD", FontSize.Large, UIConstants.TextColor);
            yourScore.RelativePositionInVixels = new Vector2(90, 55);

            var xs = 0f;
            var splittersX = 0f;
            var itemsY = 200f;

            var player = new TextBlock(screen, this, "PLAYER", FontSize.Small, UIConstants.TextColor);
            player.RelativePositionInVixels = new Vector2(102, itemsY);

            // xs is the left edge of the first data column, 30 vixels past the PLAYER label.
            // itemsY moves to the top of the first row, 12 vixels below that label.
            xs = player.RelativePositionInVixels.X + player.WidthInVixels + 30;
            itemsY = player.RelativePositionInVixels.Y + player.HeightInVixels + 12;

            var titles = new[] {"SCORE", "MONEY", "HERO", "ACTIVE", "PASSIVE"};
            var y = itemsY;
            // Each row is 118 vixels tall, and 59, half of that, is the row's vertical midpoint.
            // Titles and cards are centered on that midpoint.
            var yIncrement = 118; // 59 * 2
            for (var i = 0; i < titles.Length; i++)
            {
                var splitter = new NineGrid(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("HSplitter"));
                splitter.RelativePositionInVixels = new Vector2(90, y);
                splitter.WidthInVixels += 106;
                var title = new TextBlock(screen, this, titles[i], FontSize.Small, UIConstants.TextColor);
                // Centers the title on the row midpoint y+59, shifted down by 5.
                title.RelativePositionInVixels = new Vector2(102, 5 + y + 59 - title.HeightInVixels / 2);
                // After the loop, y is itemsY + 5*118 = itemsY + 590, the bottom of the last row.
                // Both vertical splitters use it for their height.
                y += yIncrement;
            }

            // splittersX is the midpoint between xs and the right end of the splitters, which is
            // 90 + sprite width + 106. With a sprite width of 800 and xs of 300, the right end is
            // 996 and splittersX = 300 + 696/2 = 648. Both columns therefore have the same width.
            splittersX = xs +
                         (ResolutionProvider.PixelToVixel(
                             SpriteSheet.GetSheet("Popover").GetSprite("HSplitter").WidthInPixels) + 106 - xs + 90)/2;

            var you = new TextBlock(screen, this, "YOU", FontSize.Small, UIConstants.TextColor);
            you.RelativePositionInVixels = new Vector2(xs + 12, player.RelativePositionInVixels.Y);

            // The opponent's name is uppercased and truncated to the column width (splittersX -
            // xs), so it stays inside its column.
            var opponent = new TextBlock(screen, this, GameOptionHelpers.TruncateToFit(opponentName.ToUpper(),
                FontManager.Instance.GetFont(FontSize.Small), splittersX - xs, ResolutionProvider), FontSize.Small, UIConstants.TextColor);
            opponent.RelativePositionInVixels = new Vector2(splittersX + 12, player.RelativePositionInVixels.Y);

            var vSplitter = new NineGrid(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("VSplitter"));
            vSplitter.RelativePositionInVixels = new Vector2(xs, itemsY);
            vSplitter.HeightInVixels = y - itemsY;

            vSplitter = new NineGrid(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("VSplitter"));
            vSplitter.RelativePositionInVixels = new Vector2(splittersX, itemsY);
            vSplitter.HeightInVixels = y - itemsY;

            // i = 0 fills the local player's column at xs with a blue city icon, and i = 1 fills
            // the opponent's column at splittersX with a red one. (playerIndex+1)%2 selects the
            // other of the two player slots: 0 gives 1, and 1 gives 0.
            for (var i = 0; i < 2; i++)
            {
                var itemY = itemsY;
                var playerI = i != 0 ? (playerIndex + 1) % 2 : playerIndex;
                var x = i != 0 ? splittersX : xs;

                // score
                var container = new SpriteControl(screen, this, SpriteSheet.GetSheet("HUD").GetSprite("SBCityContainer"));
                container.RelativePositionInVixels = new Vector2(x, itemY + 5);
                var icon = new SpriteControl(screen, container,
                    SpriteSheet.GetSheet("HUD").GetSprite("HUD_City_" + (i != 0 ? "Red" : "Blue")));
                icon.RelativePositionInVixels = new Vector2(178, -35);
                icon.Scale = 0.88f;
                var score = new TextBlock(screen, container,
                    GameOptionHelpers.ToUIString(turnBuilder.Game.PlayerStats[playerI].CityPoints) + "/" +
                    GameOptionHelpers.ToUIString(GameConfig.Instance.CityPointsToWin), FontSize.Small,
                    UIConstants.TextColor);
                score.RelativePositionInVixels = new Vector2(54, 34);
                // itemY moves down one row after every section, including sections that are
                // skipped below, so each later section stays aligned with its titled row.
                itemY += yIncrement;

                // money
                container = new SpriteControl(screen, this, SpriteSheet.GetSheet("HUD").GetSprite("SBMoneyContainer"));
                container.RelativePositionInVixels = new Vector2(x, itemY + 5);
                score = new TextBlock(screen, container,
                    GameOptionHelpers.ToUIString(turnBuilder.Game.PlayerStats[playerI].Money),
                    FontSize.Small, UIConstants.TextColor);
                score.RelativePositionInVixels = new Vector2(54, 34);
                itemY += yIncrement;

                // hero
                if (turnBuilder.Game.PlayerStats[playerI].HeroUnit != Tanks2Engine.Units.UnitType.None)
                {
                    container = new SpriteControl(screen, this,
                        SpriteSheet.GetSheet("Popover").GetSprite("Card_PerkContainer"));
                    // The card sits 24 vixels inside the column and is centered on the row
                    // midpoint, shifted down by 2.
                    container.RelativePositionInVixels = new Vector2(x + 24, 2 + itemY + 59 - container.HeightInVixels / 2);
                    SpriteControl heroImage;
                    string heroName;
                    if (turnBuilder.Game.PlayerStats[playerI].HeroUnit == Tanks2Engine.Units.UnitType.All)
                    {
                        heroImage = new SpriteControl(screen, container,
                            SpriteSheet.GetSheet("Perks").GetSprite("AllHeroes"));
                        heroName = "ALL";
                    }
                    else
                    {
                        heroImage = new SpriteControl(screen, container,
                            UnitUI.GetUI(turnBuilder.Game.PlayerStats[playerI].HeroUnit, UnitUIMode.Outline,
                                turnBuilder.Game.PlayerStats[playerI].Skin, i == 0).Sprite);
                        heroName = PerkUiInfo.GetPerkUiInfo(turnBuilder.Game.PlayerStats[playerI].HeroUnit).Name;
                    }
                    heroImage.RelativePositionInVixels = new Vector2(
                        container.WidthInVixels/2 - heroImage.WidthInVixels/2,
                        container.HeightInVixels/2 - heroImage.HeightInVixels/2);
                    heroImage.Scale = 0.6f;
                    // The wrap width is the column width minus 12 of left padding, 12 of right
                    // padding, the card width and a 12-vixel gap after the card. It is converted
                    // to pixels because WrapText is given a pixel width.
                    var hero = new TextBlock(screen, container,
                        GameOptionHelpers.WrapText(heroName.ToUpper(), FontSize.Small,
                            ResolutionProvider.VixelToPixel(splittersX - xs - 12 - 12 - container.WidthInVixels - 12)),
                        FontSize.Small, UIConstants.TextColor);
                    // The name starts 12 vixels right of the card and is centered on y=50 within
                    // the card.
                    hero.RelativePositionInVixels = new Vector2(container.WidthInVixels + 12, 50 - hero.HeightInVixels/2);
                }
                itemY += yIncrement;

                // The active perk card uses the same layout and wrap width as the hero card, and
                // it is skipped when the perk is None.
                if (turnBuilder.Game.PlayerStats[playerI].ActivePerk != ActivePerk.None)
                {
                    var activePerk = PerkUiInfo.GetPerkUiInfo(turnBuilder.Game.PlayerStats[playerI].ActivePerk);
                    container = new SpriteControl(screen, this,
                        SpriteSheet.GetSheet("Popover").GetSprite("Card_PerkContainer"));
                    container.RelativePositionInVixels = new Vector2(x + 24, 2 + itemY + 59 - container.HeightInVixels / 2);
                    var image = new SpriteControl(screen, container, activePerk.Sprite);
                    image.RelativePositionInVixels = new Vector2(container.WidthInVixels / 2 - image.WidthInVixels / 2,
                        container.HeightInVixels / 2 - image.HeightInVixels / 2);
                    image.Scale = 0.6f;
                    var title = new TextBlock(screen, container,
                        GameOptionHelpers.WrapText(activePerk.Name.ToUpper(), FontSize.Small,
                            ResolutionProvider.VixelToPixel(splittersX - xs - 12 - 12 - container.WidthInVixels - 12)),
                        FontSize.Small, UIConstants.TextColor);
                    title.RelativePositionInVixels = new Vector2(container.WidthInVixels + 12, 50 - title.HeightInVixels/2);
                }
                itemY += yIncrement;

                // The passive perk card uses the same layout again, on the last row.
                if (turnBuilder.Game.PlayerStats[playerI].PassivePerk != PassivePerk.None)
                {
                    var passivePerk = PerkUiInfo.GetPerkUiInfo(turnBuilder.Game.PlayerStats[playerI].PassivePerk);
                    container = new SpriteControl(screen, this, SpriteSheet.GetSheet("Popover").GetSprite("Card_PerkContainer"));
                    container.RelativePositionInVixels = new Vector2(x + 24, 2 + itemY + 59 - container.HeightInVixels / 2);
                    icon = new SpriteControl(screen, container, passivePerk.Sprite);
                    icon.RelativePositionInVixels = new Vector2(container.WidthInVixels / 2 - icon.WidthInVixels / 2,
                        container.HeightInVixels / 2 - icon.HeightInVixels / 2);
                    icon.Scale = 0.6f;
                    var title = new TextBlock(screen, container,
                        GameOptionHelpers.WrapText(passivePerk.Name.ToUpper(), FontSize.Small,
                            ResolutionProvider.VixelToPixel(splittersX - xs - 12 - 12 - container.WidthInVixels - 12)),
                        FontSize.Small, UIConstants.TextColor);
                    title.RelativePositionInVixels = new Vector2(container.WidthInVixels + 12, 50 - title.HeightInVixels/2);
                }
            }

            // The height is the top of the first row, plus five rows of 118, plus a 77-vixel
            // bottom margin.
            _container.HeightInVixels = itemsY + (yIncrement*titles.Length) + 77;
        }
    }
}

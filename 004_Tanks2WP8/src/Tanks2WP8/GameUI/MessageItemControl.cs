/*
 * Builds one chat message bubble: a blue nine-grid aligned right for the player, or a red one
 * aligned left for others, 80% as wide as the parent. Inside it the wrapped message sits at the
 * top, with the sender name and a relative timestamp on a row below. The bubble grows as each
 * piece is added, and the control takes the bubble's final height. parentControl must be non-null
 * with its width already set.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;

namespace Tanks2WP8.GameUI
{ 
    public class MessageItemControl : Control
    {
        public MessageItemControl(ControlBasedScreen parentScreen, Control parentControl, bool isPlayer, string playerName, string message, DateTime timestamp) : base(parentScreen, parentControl)
        {
            var popup = SpriteSheet.GetSheet("Popover");

            var nineGrid = new NineGrid(parentScreen, this, popup.GetSprite("Messaging_Grid" + (isPlayer ? "Blue" : "Red")))
            {
                WidthInVixels = parentControl.WidthInVixels * 0.8f
            };
            // The player's bubble is inset 18 vixels from the right edge; others start at 0.
            nineGrid.RelativePositionInVixels = isPlayer ? new Vector2(parentControl.WidthInVixels - nineGrid.WidthInVixels - 18, nineGrid.RelativePositionInVixels.Y) : new Vector2(0, nineGrid.RelativePositionInVixels.Y);

            // Left and right text insets differ by side; e.g. others' text starts 40 in and the
            // date ends 10 from the right, while the player's starts 20 in and ends 30 from the
            // right.
            var textX = !isPlayer ? 40 : 20;
            var endTextX = !isPlayer ? 10 : 20 + 10;

            var text = new TextBlock(parentScreen,
                                     nineGrid,
                                     GameOptionHelpers.WrapText(message, FontSize.Small, ResolutionProvider.VixelToPixel(nineGrid.WidthInVixels * 0.95f)),
                                     FontSize.Small,
                                     Constants.UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(textX, 20)
            };

            // Height is 20 above the message, the message itself and 30 below.
            nineGrid.HeightInVixels = 20 + text.HeightInVixels + 30;

            var dateText = new TextBlock(parentScreen,
                                         nineGrid,
                                         GameOptionHelpers.ToRelativeDateString(timestamp, true).ToUpper(),
                                         FontSize.Small,
                                         Constants.UIConstants.TextColor);
            // The date is right-aligned and placed at the bubble's current bottom, which becomes
            // the name row.
            dateText.RelativePositionInVixels = new Vector2(nineGrid.WidthInVixels - dateText.WidthInVixels - endTextX, nineGrid.HeightInVixels);

            // The name is cut to the width left after both insets, the date and a 15-vixel gap.
            text = new TextBlock(parentScreen,
                                 nineGrid,
                                 GameOptionHelpers.TruncateToFit(playerName.ToUpper(), FontManager.Instance.GetFont(FontSize.Small), nineGrid.WidthInVixels - textX - endTextX - dateText.WidthInVixels - 15, ResolutionProvider),
                                 FontSize.Small,
                                 Constants.UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(textX, nineGrid.HeightInVixels)
            };

            // The bubble grows to hold the name row plus 10 vixels of padding.
            nineGrid.HeightInVixels += text.HeightInVixels + 10;
            HeightInVixels = nineGrid.HeightInVixels;
        }
    }
}

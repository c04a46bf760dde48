/*
 * Shows a popover card with the opponent's name, wins, losses and time played, built entirely in
 * the constructor. The card scales in and a red ribbon animates to the card's left edge, showing
 * "20" for an AI opponent and "1" otherwise. The name falls back to the unknown-user name when
 * null.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Game;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using Tanks2Engine;
using Tanks2Engine.Extensions;


namespace Tanks2WP8.GameUI
{
    public class PlayerCardControl : PopoverControl
    {
        public PlayerCardControl(ControlBasedScreen screen, string opponentName, int opponentWins, int opponentLosses, int opponentTimePlayedInSeconds, int playerIndex, TurnBuilder turnBuilder, bool isAiOpponent) : base(screen, false)
        {
            Logger.Instance.LogEvent("GoToPlayerCard");

            SpriteSheet sheet = SpriteSheet.GetSheet("Popover");

            TextBlock titleControl = new TextBlock(screen, this, (opponentName ?? UIConstants.UnknownUserName).ToUpper(), FontSize.Large, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(90,55)};

            SpriteControl cardContainer = new SpriteControl(screen, this, sheet.GetSprite("Card_Container")) {RelativePositionInVixels = new Vector2(170,190)};

            new ControlScaleAnimation(cardContainer, TimeSpan.FromSeconds(0.5), 0.1f, 1).Start();

            // Each stat block is shifted right by its title overhang, and the next one starts
            // after the previous block's width, overhang and a gap of 20.
            var winControl = new StyledTextBlock(screen, cardContainer, opponentWins.ToString(), "WINS", true) { RelativePositionInVixels = new Vector2(135, 70) };
            winControl.RelativePositionInVixels += new Vector2(winControl.TitleWidthOverhang, 0);

            var lossesControl = new StyledTextBlock(screen, cardContainer, opponentLosses.ToString(), "LOSSES", true) { RelativePositionInVixels = new Vector2(winControl.RelativePositionInVixels.X + winControl.WidthInVixels + winControl.TitleWidthOverhang + 20, winControl.RelativePositionInVixels.Y) };
            lossesControl.RelativePositionInVixels += new Vector2(lossesControl.TitleWidthOverhang, 0);

            // Seconds are divided into whole minutes before formatting, so 150 seconds becomes 2.
            var timePlayedControl = new StyledTextBlock(screen, cardContainer, GameOptionHelpers.FriendlyTimePlayed(opponentTimePlayedInSeconds / 60), "PLAYED", true) { RelativePositionInVixels = new Vector2(lossesControl.RelativePositionInVixels.X + lossesControl.WidthInVixels + lossesControl.TitleWidthOverhang + 20, winControl.RelativePositionInVixels.Y) };

            SpriteControl deadlyAttackRibbon = new SpriteControl(screen, this, sheet.GetSprite("Card_RibbonRed"));
            // The ribbon is centred on the card's left edge and on the card's vertical middle,
            // then starts a 0.4-second position animation between (-150, -150) and zero.
            deadlyAttackRibbon.RelativePositionInVixels = new Vector2(cardContainer.RelativePositionInVixels.X - (deadlyAttackRibbon.WidthInVixels / 2), cardContainer.RelativePositionInVixels.Y + (cardContainer.HeightInVixels / 2) - (deadlyAttackRibbon.HeightInVixels / 2));
            new ControlPositionAnimation(deadlyAttackRibbon, TimeSpan.FromSeconds(0.4), new Vector2(-150, -150), Vector2.Zero).Start();

            TextBlock ribbonText = new TextBlock(screen, deadlyAttackRibbon, isAiOpponent ? "20" : "1", FontSize.Large, UIConstants.TextColor);
            // The number is centred on the ribbon and then nudged by (6, 7).
            ribbonText.RelativePositionInVixels = new Vector2(6, 7) + new Vector2((deadlyAttackRibbon.WidthInVixels / 2) - (ribbonText.WidthInVixels / 2), (deadlyAttackRibbon.HeightInVixels / 2) - (ribbonText.HeightInVixels / 2));

            // The container is shortened by 150 after all children are placed.
            _container.HeightInVixels -= 150;
        }
    }
}

/*
 * Builds one tappable tile of a game list from a GameSummary. The tile art depends on whose turn
 * it is, and text blocks show the opponent, the round and a colored status line worked out from
 * the game status and city points. The map thumbnail is either the game's own map or, when hidden,
 * a fixed map with a question mark drawn over it. Everything is created in the constructor at
 * fixed vixel offsets relative to the tile.
 */
using Microsoft.Xna.Framework;
using NetworkTypes;
using MelneLor.Controls;
using MelneLor.Misc;
using Sprite = Tanks2WP8.Core.Sprites.Sprite;
using SpriteSheet = Tanks2WP8.Core.Sprites.SpriteSheet;
using Tanks2WP8.Constants;

namespace Tanks2WP8.Menus
{
    public class GameListItemControl : Control
    {
        /// <summary>
        /// Status-line color for a win or a points lead; the tied and losing colors follow.
        /// </summary>
        readonly Color _colorWinning = new Color(148, 213, 000);

        readonly Color _colorTied = new Color(225, 230, 30);

        readonly Color _colorLosing = new Color(255, 112, 112);
        
        public GameListItemControl(ControlBasedScreen parentScreen, Control parentControl, GameSummary summary, bool yourTurn, bool hideMap) :
            base(parentScreen, parentControl)
        {
            var spriteSheet = SpriteSheet.GetSheet("GameList");
            
            // Chooses the GameItemTilePlayer or GameItemTileEnemy sprite, and the control then
            // takes that sprite's size as its own.
            SpriteControl tile = new SpriteControl(parentScreen, this, spriteSheet.GetSprite("GameItemTile" + (yourTurn ? "Player" : "Enemy")));
            tile.IsButton = true;

            WidthInVixels = tile.WidthInVixels;
            HeightInVixels = tile.HeightInVixels;

            string opponentName = summary.OpponentName ?? UIConstants.UnknownUserName;
            // A null opponent name falls back to the shared unknown-user text, then is upper-cased
            // and shortened with a trailing ellipsis to fit 410 vixels.
            opponentName = opponentName.ToUpper().TruncateToFit(FontManager.Instance.GetFont(FontSize.Medium), 410, ResolutionProvider);
            TextBlock opponentBlock = new TextBlock(parentScreen, this, opponentName, FontSize.Medium, UIConstants.TextColor);
            opponentBlock.RelativePositionInVixels = new Vector2(190, 35);

            // Two moves make a round, using integer division: moves 0 and 1 show Round 1, and
            // moves 2 and 3 show Round 2.
            TextBlock roundBlock = new TextBlock(parentScreen, this, "Round " + ((summary.MoveNumber / 2) + 1), FontSize.Small, UIConstants.TextColor);
            roundBlock.RelativePositionInVixels = new Vector2(630, 30);

            string scoreLead;
            Color scoreColor;
            GameStatus gameStatus = (GameStatus)summary.Status;
            // Only a win by this player's side gets its own message; any other status, finished or
            // not, is described by the city-point comparison below, with equal points reading as
            // tied.
            if ((gameStatus == GameStatus.WinPlayer1 && summary.PlayerIndex == 0)
                || (gameStatus == GameStatus.WinPlayer2 && summary.PlayerIndex == 1))
            {
                scoreLead = "You won";
                scoreColor = _colorWinning;
            }
            else if (summary.Player1CityPoints == summary.Player2CityPoints)
            {
                scoreLead = "You are tied";
                scoreColor = _colorTied;
            }
            else
            {
                int yourPoints;
                int theirPoints;
                // PlayerIndex 0 means this player is Player1, so the two point totals are swapped
                // for index 1.
                if (summary.PlayerIndex == 0)
                {
                    yourPoints = summary.Player1CityPoints;
                    theirPoints = summary.Player2CityPoints;
                }
                else
                {
                    yourPoints = summary.Player2CityPoints;
                    theirPoints = summary.Player1CityPoints;
                }

                if (yourPoints > theirPoints)
                {
                    // A difference of exactly 1 uses the singular: 5 to 3 reads winning by 2 city
                    // points, while 4 to 3 reads winning by 1 city point.
                    if (yourPoints - theirPoints == 1)
                    {
                        scoreLead = string.Format("You are winning by {0} city point", yourPoints - theirPoints);
                    }
                    else
                    {
                        scoreLead = string.Format("You are winning by {0} city points", yourPoints - theirPoints);
                    }

                    scoreColor = _colorWinning;
                }
                else
                {
                    if (theirPoints - yourPoints == 1)
                    {
                        scoreLead = string.Format("You are losing by {0} city point", theirPoints - yourPoints);
                    }
                    else
                    {
                        scoreLead = string.Format("You are losing by {0} city points", theirPoints - yourPoints);
                    }

                    scoreColor = _colorLosing;
                }
            }

            TextBlock statusBlock = new TextBlock(parentScreen, this, scoreLead, FontSize.Small, scoreColor);
            statusBlock.RelativePositionInVixels = new Vector2(188, 107);

            {
                // With hideMap the real map name is ignored and the BoomTown thumbnail is drawn
                // under the question mark; a null sprite simply leaves the thumbnail out.
                Sprite mapSprite = GameOptionHelpers.GetMapSprite(hideMap ? "BoomTown" : summary.MapName);
                if (mapSprite != null)
                {
                    SpriteControl mapIcon = new SpriteControl(parentScreen, this, mapSprite);
                    mapIcon.RelativePositionInVixels = new Vector2(32, 30);
                }
            }

            if (hideMap)
            {
                SpriteControl qMark = new SpriteControl(parentScreen, this, SpriteSheet.GetSheet("NewGame").GetSprite("MapQuestionMark"));
                qMark.RelativePositionInVixels = new Vector2(60, 48);
            }

            // The whole item is marked as a button, in addition to the tile inside it.
            IsButton = true;
        }
    }
}

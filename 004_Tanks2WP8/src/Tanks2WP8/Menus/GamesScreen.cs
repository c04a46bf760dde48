/*
 * Shows the player's game list: a fixed container with a back button and title, over a clipped,
 * vertically scrolling panel. The panel is rebuilt from scratch whenever the remote list from
 * GameManager, the locally stored list, or the fetch error text changes. Update polls those
 * sources every frame, shows a spinner while a fetch runs, and requests a refresh after five
 * minutes. UpdateGames lays out the panel from top to bottom with a running y offset and splits
 * games into "your turn" and "their turn" sections. CreateGameListItemControl adds each tile and
 * wires its tap to open a LoadGameScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks2Engine.Game;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using MelneLor.Controls;
using MelneLor.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NetworkTypes;

namespace Tanks2WP8.Menus
{
    public class GamesScreen : MenuScreen
    {
        /// <summary>
        /// Scrolling panel that holds every row built by UpdateGames; all of its children are
        /// discarded on each rebuild.
        /// </summary>
        readonly Control _rootControl;
        readonly SpinnerControl _loadingIcon;

        SpriteControl _newGame;
        /// <summary>
        /// Holds the error text currently shown; Update compares its Text with the manager's
        /// current error to detect a change.
        /// </summary>
        TextBlock _errorString;

        /// <summary>
        /// Time of the last refresh request that actually started a fetch; the five-minute auto
        /// refresh is measured from it.
        /// </summary>
        DateTime _lastUpdateTime;

        /// <summary>
        /// Last lists rendered. These are compared by reference, not by content, so only a
        /// different list instance from a source triggers a rebuild.
        /// </summary>
        List<GameSummary> _remoteGames = new List<GameSummary>();
        List<GameSummary> _localGames = new List<GameSummary>();

        public GamesScreen(MenuBackgroundScreen background) : base(background)
        {
            Logger.Instance.LogEvent("GoToGamesScreen");
            this.EnabledGestures = GestureType.Tap | GestureType.DoubleTap | GestureType.Hold | GestureType.HorizontalDrag;

            var spritesheet = SpriteSheet.GetSheet("GameList");
            var menusSheet = SpriteSheet.GetSheet("Menus");

            var ourRoot = new SpriteControl(this, RootControl, spritesheet.GetSprite("GameListContainer"));
            ourRoot.RelativePositionInVixels =
            new Vector2(
                (this.ResolutionProvider.SizeInVixels.X - ourRoot.WidthInVixels) / 2f,
                    250f);
                    
            new SpriteControl(this, ourRoot, menusSheet.GetSprite("BackButton"))
            {
                RelativePositionInVixels = new Vector2(94f, 42f), IsButton = true
            }.Clicked += (s, e) =>
            {
                this.HandleBack(false);
            };

            var title = new TextBlock(this, ourRoot, "GAMES", FontSize.Large, UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(235f, 60f)
            };
            // Tapping the title forces an immediate refresh of the game list.
            title.Clicked += (s, e) =>
            {
                GameManager.Instance.RefreshGameList();
            };

            _rootControl = new Control(this, ourRoot)
            {
                WidthInVixels = 814f,
                HeightInVixels = 1200,
                RelativePositionInVixels = new Vector2(110f, 200f),
                ClipChildren = true,
                IsVerticalScrollEnabled = true
            };

            new ScrollBar(ourRoot, _rootControl)
            {
                RelativePositionInVixels = new Vector2(940f, 200f)
            };

            _loadingIcon = new SpinnerControl(this, ourRoot, false);
            // Puts the spinner at x 510, centred vertically on the title and raised by 6 vixels.
            _loadingIcon.RelativePositionInVixels = new Vector2(510f, -6f + title.RelativePositionInVixels.Y + (title.HeightInVixels - _loadingIcon.HeightInVixels) / 2.0f);

            if (!PlatformDependencies.Settings.NotificationsAreEnabled && !GameManager.Instance.GamesListFetchInProgress)
            {
                GameManager.Instance.RefreshGameList();
            }

            // The five-minute interval counts from when the screen opened, whether or not a fetch
            // was started above.
            _lastUpdateTime = DateTime.UtcNow;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            var remoteGames = GameManager.Instance.Games;
            var localGames = PlatformDependencies.GameStore.LocalGames();

            // A change in any one of the three sources rebuilds the whole panel.
            if (remoteGames != _remoteGames 
             || localGames != _localGames 
             || GameManager.Instance.GamesListFetchError != _errorString.Text)
            {
                UpdateGames(localGames, remoteGames, GameManager.Instance.GamesListFetchError);
            }

            _loadingIcon.IsVisible = GameManager.Instance.GamesListFetchInProgress;
            if (!GameManager.Instance.GamesListFetchInProgress)
            {
                // After more than 5 idle minutes a refresh is requested. The stamp only moves if a
                // fetch really started, so a request that fails to start is retried on the next
                // frame.
                if (DateTime.UtcNow.Subtract(_lastUpdateTime).TotalMinutes > 5.0)
                {
                    GameManager.Instance.RefreshGameList();
                    if (GameManager.Instance.GamesListFetchInProgress)
                    {
                        _lastUpdateTime = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Local games are placed ahead of remote ones, and a null list counts as empty; the passed
        /// lists become the new reference points for Update's change check.
        /// </summary>
        void UpdateGames(List<GameSummary> localGames, List<GameSummary> remoteGames, string errorString)
        {
            _localGames = localGames;
            _remoteGames = remoteGames;

            var games = new List<GameSummary>();
            if (localGames != null)
            {
                games.AddRange(localGames);
            }
            if (remoteGames != null)
            {
                games.AddRange(remoteGames);
            }

            var sheet = SpriteSheet.GetSheet("GameList");

            // Children are copied to a list first, so that removing them does not disturb the
            // enumeration.
            var removeList = _rootControl.Children.ToList();
            foreach (var child in removeList)
            {
                child.RemoveFromVisualTree();
            }

            float y = 1f;
            var title = new TextBlock(this, _rootControl, "YOUR TURN", FontSize.Medium, UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(8f, y)
            };
            // Row height is measured with "j" so the descender is included, plus a 6-vixel gap.
            y += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j", ResolutionProvider).Y + 6f;

            _newGame = new SpriteControl(this, _rootControl, sheet.GetSprite("CreateGameTile"))
            {
                Text = "NEW GAME",
                TextSize = FontSize.Medium,
                TextHorizontalPositionInVixels = 190f,
                RelativePositionInVixels = new Vector2(6f, y),
                IsButton = true
            };
            _newGame.Clicked += (s, e) =>
            {
                BackgroundScreen.AddScreen(new NewGameScreen(BackgroundScreen));
            };
            y += _newGame.HeightInVixels + 14f;

            // The error block is always created, even with no text, so that Update has something
            // to compare against; space is reserved only when there is an error.
            _errorString = new TextBlock(this, _rootControl, null, FontSize.Small, UIConstants.TextColor) { RelativePositionInVixels = new Vector2(8f, y), Text = errorString };
            if (!string.IsNullOrEmpty(errorString))
            {
                y += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), "j", ResolutionProvider).Y + 8f;
            }

            if (games.Count > 0)
            {
                // A game is the player's turn when MoveNumber % 2 equals PlayerIndex. For example,
                // move 3 with index 1 gives 1 == 1, which is your turn, while move 4 with index 1
                // gives 0, which is their turn. Within each section the oldest LastPlayed comes
                // first.
                foreach (var game in games.Where(s => s.MoveNumber % 2 == s.PlayerIndex).OrderBy(s => s.LastPlayed))
                {
                    y = CreateGameListItemControl(game, y, true);
                }

                // The "THEIR TURN" heading only appears when at least one game is waiting on the
                // opponent.
                if (games.Any(s => s.MoveNumber % 2 != s.PlayerIndex))
                {
                    y += 18f;

                    var theirTurn = new TextBlock(this, _rootControl, "THEIR TURN", FontSize.Medium, UIConstants.TextColor)
                    {
                        RelativePositionInVixels = new Vector2(6f, y)
                    };

                    y += GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Medium), "j", ResolutionProvider).Y + 6f;

                    foreach (var game in games.Where(s => s.MoveNumber % 2 != s.PlayerIndex).OrderBy(s => s.LastPlayed))
                    {
                        y = CreateGameListItemControl(game, y, false);
                    }
                }
            }

            // The scroll extent is the final y, which covers every row added above.
            _rootControl.ScrollableSizeInVixels = new Vector2(_rootControl.WidthInVixels, y);
        }

        float CreateGameListItemControl(GameSummary game, float height, bool yourTurn)
        {
            var isLocalGame = _localGames != null && _localGames.Contains(game);
            // For a remote game at move 1 where this player is index 1, the tile hides the map,
            // and the tap passes a null map name to LoadGameScreen.
            var hideMap = !isLocalGame && game.MoveNumber == 1 && game.PlayerIndex == 1;
            var item = new GameListItemControl(this, _rootControl, game, yourTurn, hideMap)
            {
                RelativePositionInVixels = new Vector2(6f, height)
            };
            height += item.HeightInVixels + 14f;

            var gameId = game.GameId;
            item.Clicked += (s, e) =>
            {
                string mapCanonicalName = game.MapName;
                if (hideMap)
                {
                    mapCanonicalName = null; 
                }

                // Falls back to Guid.Empty when no user id is stored.
                var userId = Guid.Empty;
                if (PlatformDependencies.Settings.UserId != null)
                {
                    userId = PlatformDependencies.Settings.UserId.Value;
                }
                ScreenManager.AddScreen(new LoadGameScreen(userId, gameId, isLocalGame, mapCanonicalName, game.OpponentName, null));
            };

            return height;
        }
    }
}

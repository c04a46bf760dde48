/*
 * Shows a loading screen with a random gameplay tip and a spinner while a game's round state is
 * fetched, from the local game store for local games or on a background task from the network when
 * online. Update polls the work in a fixed chain: when the round state arrives it either saves the
 * supplied join action as the current move's partial actions or fetches the stored partial
 * actions, and whichever of those finishes opens the next screen. Any failure puts the screen into
 * error mode with a dialog, and closing that dialog backs out of the screen. Draw clears to black
 * when a map name was given and to grey otherwise.
 */
using Microsoft.Xna.Framework;
using MelneLor;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using MelneLor.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tanks2Engine;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Maps;
using Tanks2WP8.Menus;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;

namespace Tanks2WP8.GameUI
{
    public class LoadGameScreen : ControlBasedScreen
    {
        /// <summary>
        /// Set from whether a map name was passed; Draw uses it to choose the clear colour.
        /// </summary>
        private bool _hasMapInfo;
        /// <summary>
        /// Set by ShowError and never cleared; together with a null _errorDialog it tells Update
        /// that the error dialog has been dismissed.
        /// </summary>
        private bool _inErrorMode;
        private DialogPopup _errorDialog;
        /// <summary>
        /// First link of the chain; when it completes Update starts exactly one of _actionLoadTask
        /// or _saveTask, chosen by whether _options is null.
        /// </summary>
        private Task<RoundState> _loadingTask;
        private Task<List<GameAction>> _actionLoadTask;
        private Task _saveTask;
        /// <summary>
        /// When non-null, this join action is saved as the only partial action for the current move
        /// and passed to PlayGameScreen in place of stored actions.
        /// </summary>
        private readonly JoinGameAction _options;
        private RoundState _roundState;

        /// <summary>
        /// With no map name, enemy name or join action, the header reads "LOADING", the background
        /// is grey and stored partial actions are fetched.
        /// </summary>
        public LoadGameScreen(Guid userId, Guid gameId, bool isLocalGame)
            : this(userId, gameId, isLocalGame, null, null, null)
        {
        }

        public LoadGameScreen(Guid userId, Guid gameId, bool isLocalGame, string mapCanonicalName, string enemyName, JoinGameAction options)
        {
            Logger.Instance.LogEvent("GoToLoadGameScreen");

            _options = options;
            _hasMapInfo = mapCanonicalName != null;

            var tips = new List<string>
                {
                    "Double tap to automatically commit your unit move or attack.",
                    "You can tap the screen up to 3 times to speed up animations.",
                    "AutoPlay uses AI to play your turn for you.",
                    "Be the first to capture 20 city points to win the game.",
                    "Critical attacks double your attack damage.",
                    "Magnetic abilities are a powerful way to control the battlefield."
                };

            // Picks one tip at random each time the screen is built.
            var index = new FastRandom().Next(tips.Count);
            var tip = tips[index];

            // With a map name, a MapControl of that map is built at full screen size as the
            // backdrop, which is why Draw then clears to black.
            if (mapCanonicalName != null)
            {
                var map = MapManager.Instance.GetMapByCanonicalName(mapCanonicalName);
                var mapUI = MapUIManager.Instance.GetMapUI(map);
                var mapControl = new MapControl(this, null, mapUI)
                {
                    WidthInVixels = ResolutionProvider.SizeInVixels.X,
                    HeightInVixels = ResolutionProvider.SizeInVixels.Y
                };
            }

            var spriteSheet = SpriteSheet.GetSheet("HUD");

            // The border is 200 vixels wider than the screen and shifted 100 left, so both of its
            // end caps fall off-screen.
            var topBorder = new ThreeGrid(this, null, spriteSheet, "Attack_Top", false);
            topBorder.WidthInVixels = ResolutionProvider.SizeInVixels.X + 200;
            topBorder.RelativePositionInVixels = new Vector2(-100, -2);

            var mapTextBlock = new TextBlock(this, null, (mapCanonicalName == null ? "LOADING" : MapManager.Instance.ConvertToUiName(mapCanonicalName)).ToUpper(), FontSize.Large, Constants.UIConstants.TextColor);
            // Vertically centres the title within the top border, then raises it by 10 vixels.
            mapTextBlock.RelativePositionInVixels = new Vector2(25, -10 + topBorder.HeightInVixels / 2 - mapTextBlock.HeightInVixels / 2);

            // The enemy name is cut to the space left beside the map title: border width less 60
            // vixels of margin less the title width; e.g. a 1000-vixel border and a 300-vixel
            // title leave 640.
            var tb = new TextBlock(this,
                                   null,
                                   GameOptionHelpers.TruncateToFit((enemyName ?? String.Empty).ToUpper(), FontManager.Instance.GetFont(FontSize.Medium), topBorder.WidthInVixels - 40 - 20 - mapTextBlock.WidthInVixels, ResolutionProvider),
                                   FontSize.Medium,
                                   Constants.UIConstants.TextColor);
            // Right-aligned 13 vixels from the screen's right edge, on the same centre line as the
            // title.
            tb.RelativePositionInVixels = new Vector2(ResolutionProvider.SizeInVixels.X - 13 - tb.WidthInVixels, -10 + topBorder.HeightInVixels / 2 - tb.HeightInVixels / 2);

            var bottomBorder = new ThreeGrid(this, null, spriteSheet, "Attack_Bottom", false)
            {
                WidthInVixels = ResolutionProvider.SizeInVixels.X + 200
            };
            bottomBorder.RelativePositionInVixels = new Vector2(-100, ResolutionProvider.SizeInVixels.Y - bottomBorder.HeightInVixels);

            // The wrap width is the border width less 35 vixels on each side, converted to pixels
            // for WrapText.
            var tip2 = new TextBlock(this,
                                     null,
                                     GameOptionHelpers.WrapText(tip, FontSize.Small, ResolutionProvider.VixelToPixel(bottomBorder.WidthInVixels - 35 * 2)),
                                     FontSize.Small,
                                     Constants.UIConstants.TextColor);
            // Centred horizontally and in the bottom border, then moved 16 vixels down.
            tip2.RelativePositionInVixels =
                new Vector2(ResolutionProvider.SizeInVixels.X / 2 - tip2.WidthInVixels / 2,
                            16 + ResolutionProvider.SizeInVixels.Y - bottomBorder.HeightInVixels / 2 - tip2.HeightInVixels / 2);

            var spinner = new SpinnerControl(this, null, true);
            spinner.RelativePositionInVixels = new Vector2(ResolutionProvider.SizeInVixels.X / 2 - spinner.WidthInVixels / 2, ResolutionProvider.SizeInVixels.Y / 2 - spinner.HeightInVixels / 2);

            // When offline no loading task is created, so Update does nothing but wait for the
            // error dialog to close.
            if (isLocalGame)
            {
                _loadingTask = PlatformDependencies.GameStore.FetchGame(gameId);
            }
            else
            {
                var networking = PlatformDependencies.Networking;

                if (!networking.IsOnline)
                {
                    ShowError("GO ONLINE", "Connect to a network to load your game.");
                }
                else
                {
                    // Task.Run keeps the network fetch off the thread that runs Update and Draw.
                    _loadingTask = Task.Run(() =>
                    {
                        return NetworkOperations.FetchGame(userId, gameId);
                    });
                }
            }
        }

        /// <summary>
        /// The Closed handler nulls _errorDialog, which is the signal Update waits for before
        /// leaving the screen.
        /// </summary>
        private void ShowError(string title, string message)
        {
            _inErrorMode = true;
            _errorDialog = new DialogPopup(this, title, message);
            _errorDialog.Closed += (o, args) =>
                                   {
                                       _errorDialog = null;
                                   };
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Once the error dialog is gone, the screen backs out and skips the rest of the frame.
            if (_inErrorMode && _errorDialog == null)
            {
                HandleBack(false);
                return;
            }

            if (_loadingTask != null && _loadingTask.IsCompleted)
            {
                try
                {
                    // Result rethrows a faulted task's exception, so a failed fetch reaches the
                    // catch and shows the error dialog.
                    _roundState = _loadingTask.Result;

                    /*
                     * This supports the "delete perk" button which updates the UI but does not update the
                     * actions list.
                     */
                    if (_roundState.PreviousState != null)
                    {
                        // Copies the hero, both perks and the skin of PlayerStats[1] from the
                        // current state into the previous state.
                        _roundState.PreviousState.PlayerStats[1].HeroUnit = _roundState.CurrentState.PlayerStats[1].HeroUnit;
                        _roundState.PreviousState.PlayerStats[1].ActivePerk = _roundState.CurrentState.PlayerStats[1].ActivePerk;
                        _roundState.PreviousState.PlayerStats[1].PassivePerk = _roundState.CurrentState.PlayerStats[1].PassivePerk;
                        _roundState.PreviousState.PlayerStats[1].Skin = _roundState.CurrentState.PlayerStats[1].Skin;
                    }

                    if (_options != null)
                    {
                        // The join action is stored as the partial actions of the current move
                        // number.
                        _saveTask = PlatformDependencies.GameStore.SavePartialActions(_roundState.GameId, _roundState.CurrentState.MoveNumber, new List<GameAction>
                        {
                            _options
                        });
                    }
                    else
                    {
                        // Without a join action, the partial actions already stored for the
                        // current move number are fetched.
                        _actionLoadTask = PlatformDependencies.GameStore.FetchPartialActions(_roundState.GameId, _roundState.CurrentState.MoveNumber);
                    }
                }
                catch
                {
                    ShowError("ERROR", "There was an error loading the game. Please check your network connection and try again.");
                }
                finally
                {
                    // Clearing the task in finally makes this block run once, whether the load
                    // succeeded or failed.
                    _loadingTask = null;
                }
            }

            if (_actionLoadTask != null && _actionLoadTask.IsCompleted)
            {
                // A failed or cancelled fetch is cleared and reported; returning skips the rest of
                // this frame.
                if (_actionLoadTask.IsFaulted || _actionLoadTask.IsCanceled)
                {
                    _actionLoadTask = null;
                    ShowError("ERROR", "There was an error loading the game. Please check your network connection and try again.");
                    return;
                }

                // No stored actions, move 1, local player index 1 and a human opponent lead to the
                // join screen instead of play.
                if (_actionLoadTask.Result == null && _roundState.CurrentState.MoveNumber == 1 && _roundState.PlayerIndex == 1 && !_roundState.IsAiOpponent)
                {
                    ExitScreen();
                    // Assumes the first screen in the manager is a MenuBackgroundScreen; the cast
                    // throws otherwise.
                    var menu = (MenuBackgroundScreen) ScreenManager.GetScreens().First();
                    menu.AddScreen(new JoinGameScreen(menu, _roundState.GameId, _roundState.OpponentName, _roundState.CurrentState.Map.CanonicalName));
                }
                else
                {
                    ExitScreen();
                    // In every other case play starts with the fetched actions, which may be null.
                    ScreenManager.AddScreen(new PlayGameScreen(_roundState, _actionLoadTask.Result));
                }
            }

            // When the save finishes, play starts with the join action as the only partial action.
            if (_saveTask != null && _saveTask.IsCompleted)
            {
                ExitScreen();
                ScreenManager.AddScreen(new PlayGameScreen(_roundState, new List<GameAction>
                {
                    _options
                }));
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(!_hasMapInfo ? new Color(110, 121, 128) : Color.Black);

            base.Draw(gameTime);
        }
    }
}

/*
 * Shows an invitation to a game chosen elsewhere, with the opponent and map fixed and selectors
 * for hero, perks and skin that start from the saved preferences. Joining builds a JoinGameAction
 * from the selections and logs it. It then closes the background menu stack, opens a
 * LoadGameScreen carrying the action, and saves the selections as new preferences. Declining
 * disables both buttons and runs Decline on a background task. Update polls that task and leaves
 * the screen once it completes, whether or not it faulted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Utilities;
using Tanks2Engine.Units;
using Tanks2WP8.Constants;
using Tanks2WP8.GameUI;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Menus
{
    public class JoinGameScreen : MenuScreen
    {
        /// <summary>
        /// Set only by the decline button; Update watches it for completion.
        /// </summary>
        Task _declineTask;
        readonly Guid _gameId;
        public JoinGameScreen(MenuBackgroundScreen background, Guid gameId, string opponentName, string mapCanonicalName) : base(background)
        {
            Logger.Instance.LogEvent("GoToJoinGame");

            _gameId = gameId;

            // A missing opponent name is shown as the standard unknown-user name.
            opponentName = opponentName ?? UIConstants.UnknownUserName;

            var newGame = new NineGrid(this, RootControl, SpriteSheet.GetSheet("NewGame").GetSprite("NewGameContainer"));
            newGame.RelativePositionInVixels =
                new Vector2(
                    (this.ResolutionProvider.SizeInVixels.X - newGame.WidthInVixels) / 2f,
                    250f);

            new SpriteControl(this, newGame, SpriteSheet.GetSheet("Menus").GetSprite("BackButton"))
            {
                RelativePositionInVixels = new Vector2(94f, 42f), IsButton = true
            }.Clicked += (s, e) => this.HandleBack(false);

            var title = new TextBlock(this, newGame, "JOIN GAME", FontSize.Large, UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(235f, 60f)
            };
            var y = title.RelativePositionInVixels.Y + title.HeightInVixels + 40f;

            var opponentRow = new RowSelectorControl(this, newGame, "AGAINST", opponentName.ToUpper())
            {
                RelativePositionInVixels = new Vector2(99f, y)
            };
            y += opponentRow.HeightInVixels + 25f;

            // map selector
            var mapOptions = GameOptionHelpers.GetMapOptions().FindAll(m => m.Name == MapManager.Instance.ConvertToUiName(mapCanonicalName));
            var mapSelector = new RowSelectorControl(this, newGame, "MAP", mapOptions, false)
            {
                RelativePositionInVixels = new Vector2(99f, y),
                Selection = 0
            };
            y += mapSelector.HeightInVixels + 25f;

            // unit selector
            var heroOptions = GameOptionHelpers.GetHeroes();
            var heroSelector = new RowSelectorControl(this, newGame, "HERO", heroOptions, true)
            {
                RelativePositionInVixels = new Vector2(99f, y),
                Selection = PlatformDependencies.Settings.PreferredHeroIndex
            };
            y += heroSelector.HeightInVixels + 25f;

            // active perk selector
            var activePerkOptions = GameOptionHelpers.GetActivePerkOptions();
            var activePerkSelector = new RowSelectorControl(this, newGame, "ACTIVE PERK", activePerkOptions, true)
            {
                RelativePositionInVixels = new Vector2(99f, y),
                Selection = PlatformDependencies.Settings.PreferredActivePerkIndex
            };
            y += activePerkSelector.HeightInVixels + 25f;

            // passive perk selector
            var passivePerkOptions = GameOptionHelpers.GetPassivePerkOptions();
            var passivePerkSelector = new RowSelectorControl(this, newGame, "PASSIVE PERK", passivePerkOptions, true)
            {
                RelativePositionInVixels = new Vector2(99f, y),
                Selection = PlatformDependencies.Settings.PreferredPassivePerkIndex
            };
            y += passivePerkSelector.HeightInVixels + 25f;

            // skin selector
            var skinOptions = SkinUiInfo.GetSkinSelectorItems();
            var skinSelector = new RowSelectorControl(this, newGame, "UNIT SKIN", skinOptions, true)
            {
                RelativePositionInVixels = new Vector2(99f, y),
                Selection = PlatformDependencies.Settings.PreferredSkinIndex
            };

            // The extra spacing sets the button row apart from the selectors above it.
            y += skinSelector.HeightInVixels + 37.5f;

            var joinButton = new MenuButton(this, newGame, "JOIN GAME")
            {
                RelativePositionInVixels = new Vector2(92f, y)
            };

            // Each selector's item Value is cast to the enum that the matching JoinGameAction
            // property expects.
            joinButton.Clicked += (s, e) =>
            {
                var creator = new JoinGameAction
                {
                    HeroType = (UnitType)heroSelector.SelectedItem.Value, 
                    PassivePerk = (PassivePerk)passivePerkSelector.SelectedItem.Value,
                    ActivePerk = (ActivePerk)activePerkSelector.SelectedItem.Value,
                    Skin = (Skin)skinSelector.SelectedItem.Value
                };

                Logger.Instance.LogEvent(InstrumentationConstants.JoinGameAction,
                    new KeyValuePair<string, string>(InstrumentationConstants.ActivePerkParameter,
                    creator.ActivePerk.ToString()),
                    new KeyValuePair<string, string>(InstrumentationConstants.PassivePerkParameter,
                    creator.PassivePerk.ToString()),
                    new KeyValuePair<string, string>(InstrumentationConstants.HeroParameter,
                    creator.HeroType.ToString()),
                    new KeyValuePair<string, string>(InstrumentationConstants.SkinParameter,
                    creator.Skin.ToString()),
                    new KeyValuePair<string, string>(InstrumentationConstants.MapParameter,
                    mapCanonicalName));

                // The background's menu stack is backed out before the LoadGameScreen is pushed
                // onto the screen manager.
                this.BackgroundScreen.HandleBack(false, false);

                // Needs a stored user id: calling Value on a null Nullable throws
                // InvalidOperationException.
                this.ScreenManager.AddScreen(new LoadGameScreen(PlatformDependencies.Settings.UserId.Value, gameId, false, mapCanonicalName, opponentName, creator));

                // The selected indices become the starting selections the next time these
                // selectors are built.
                PlatformDependencies.Settings.PreferredActivePerkIndex = activePerkSelector.Selection;
                PlatformDependencies.Settings.PreferredPassivePerkIndex = passivePerkSelector.Selection;
                PlatformDependencies.Settings.PreferredHeroIndex = heroSelector.Selection;
                PlatformDependencies.Settings.PreferredSkinIndex = skinSelector.Selection;

                PlatformDependencies.Settings.SaveChanges();
            };

            var declineButton = new MenuButton(this, newGame, "DECLINE GAME");
            // Right-aligns the decline button 78 vixels from the container's right edge, on the
            // same row as the join button.
            declineButton.RelativePositionInVixels = new Vector2(newGame.WidthInVixels - 78f - declineButton.WidthInVixels, y);

            // The container's height is grown to enclose the button row plus a 70-vixel bottom
            // margin.
            newGame.HeightInVixels = y + declineButton.HeightInVixels + 70f;

            declineButton.Clicked += (s, e) =>
            {
                // Both buttons are disabled so that neither another decline nor a join can start
                // while the decline is in flight.
                declineButton.IsEnabled = false;
                joinButton.IsEnabled = false;
                // The network work runs on the thread pool; the UI learns the result only through
                // Update's polling.
                this._declineTask = System.Threading.Tasks.Task.Run(async () =>
                {
                    await this.Decline();
                });
            };
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Checking IsCompleted first avoids blocking the game loop on the network call.
            if(this._declineTask != null && this._declineTask.IsCompleted)
            {
                if (this._declineTask.IsFaulted)
                {
                    Logger.Instance.Assert(false, "Failure on Decline Game - tell Morgan to add a dialog");
                }
                // The screen returns to the menus even when the decline failed, once the fault has
                // been reported through the logger assert.
                this.BackgroundScreen.HandleBack(false, false);
            }
        }

        /// <summary>
        /// Fetches the current round, uses TurnBuilder to move it on to the next turn, and submits
        /// that state as this player's move.
        /// </summary>
        private async Task Decline()
        {
            var roundState = await NetworkOperations.FetchGame(PlatformDependencies.Settings.UserId.Value, _gameId);
            var builder = new TurnBuilder(roundState.CurrentState);
            builder.AdvanceToNextTurn(true);

            // The move is sent with an empty action list, so only the advanced game state from the
            // builder is submitted.
            await NetworkOperations.PlayMove(PlatformDependencies.Settings.UserId.Value, roundState.GameId, new List<GameAction>(), builder.Game);
        }
    }
}

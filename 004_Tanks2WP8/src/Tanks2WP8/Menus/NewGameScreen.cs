/*
 * Builds the new-game menu, turns the player's choices into a starting RoundState, and hands it to
 * the play screen. The constructor lays out a column of row selectors (opponent, map, hero, perks,
 * skin) and restores each one from saved settings. OnCreateGame generates the map and round state
 * on the UI thread, then starts one of the CreateXxxGame methods on a background task and saves
 * the choices back to settings. Update polls that task each frame and either opens PlayGameScreen
 * or shows an error and re-enables the button. SwitchMode and SetOpponent keep _mode, _opponent
 * and the map selector visibility in step with the opponent row.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Threading.Tasks;
using Tanks2Engine.Units;
using Tanks2Engine.Perks;
using Tanks2Engine.Utilities;
using Tanks2Engine.AI;
using Tanks2Engine.Game;
using Tanks2Engine.Actions;
using Tanks2Engine.Config;
using Tanks2Engine.Earnables;
using Tanks2Engine.Maps;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using Tanks2WP8.Stats;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using NetworkTypes;
using UnitType = Tanks2Engine.Units.UnitType;

namespace Tanks2WP8.Menus
{
    public class NewGameScreen : MenuScreen
    {
        /// <summary>
        /// The numeric values are what gets stored in PreferredEnemyIndex, so changing a value
        /// changes what an existing saved preference restores to.
        /// </summary>
        enum Mode
        {
            LocalNormal = 0,
            Friend = 1,
            MatchMe = 2,
            LocalEasy = 3,
            LocalHard = 4,
            LocalInsane = 5
        }

        /// <summary>
        /// Holds the background game creation started by OnCreateGame. Update polls it and clears
        /// it once it finishes; while it is non-null the result has not been consumed yet.
        /// </summary>
        Task<RoundState> _createGameTask;
        /// <summary>
        /// Set only by CreateMatchMeGame when it joins an existing game; otherwise it stays null
        /// when it is passed to PlayGameScreen.
        /// </summary>
        List<GameAction> _partialActions;
        /// <summary>
        /// Non-null only after SetOpponent; SwitchMode clears it on every mode change.
        /// </summary>
        Contact _opponent;
        /// <summary>
        /// Starts as LocalNormal, the enum's zero value. SwitchMode temporarily sets it back to
        /// LocalNormal while a friend is being chosen.
        /// </summary>
        Mode _mode;
        /// <summary>
        /// XP snapshot that Update compares against, so the option lists are rebuilt only when XP
        /// has changed.
        /// </summary>
        int _currentXp;
        /// <summary>
        /// Used only to pick which side the human plays in local games.
        /// </summary>
        readonly FastRandom _rand = new FastRandom();

        /// <summary>
        /// Both map rows share one position. SwitchMode shows exactly one of them: the real list,
        /// or the single "Random" entry in MatchMe mode.
        /// </summary>
        readonly RowSelectorControl _mapSelector;
        readonly RowSelectorControl _randomMapSelector;
        readonly RowSelectorControl _enemyOptions;
        readonly MenuButton _createGameButton;
        readonly RowSelectorControl _heroSelector;
        readonly RowSelectorControl _passivePerkSelector;
        readonly RowSelectorControl _activePerkSelector;
        readonly RowSelectorControl _skinSelector;

        /// <summary>
        /// Each row is placed at rowPosition, and rowPosition then moves down by that row's height
        /// plus a gap. The container's height is set last, from the final rowPosition, so a row
        /// added or removed here changes the panel's size automatically.
        /// </summary>
        public NewGameScreen(MenuBackgroundScreen background)
            : base(background)
        {
            Logger.Instance.LogEvent("GoToNewGame");
            EnabledGestures = GestureType.Tap | GestureType.Hold | GestureType.HorizontalDrag;

            // Centred horizontally in the virtual resolution and placed at a fixed 250 vixels from
            // the top.
            var container = new NineGrid(this, RootControl,
                                         SpriteSheet.GetSheet("NewGame").
                                             GetSprite("NewGameContainer"));
            container.RelativePositionInVixels =
                new Vector2((ResolutionProvider.SizeInVixels.X - container.WidthInVixels)/2, 250);

            SpriteControl backButton = new SpriteControl(this, container,
                                                         SpriteSheet.GetSheet("Menus").GetSprite("BackButton"))
            {
                RelativePositionInVixels = new Vector2(94, 42),
                IsButton = true
            };

            backButton.Clicked += (s, e) => HandleBack(false);

            var title = new TextBlock(this, container, "NEW GAME", FontSize.Large, UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(235, 60)
            };

            // First row starts 40 vixels below the title's bottom edge.
            var rowPosition = (title.RelativePositionInVixels.Y + title.HeightInVixels) + 40;

            // The tuple pairs a category heading with a subtitle; the multiplayer group advertises
            // double XP and the single-player group has none.
            var singlePlayerOptions = new Tuple<String, String>("SINGLE PLAYER", String.Empty);
            var multiplayerOptions = new Tuple<String, String>("MULTIPLAYER", "DOUBLE XP");
            var enemyOptionsItems = new List<SelectorItem>
                {
                    new SelectorItem
                        {
                            Name = "AI - EASY",
                            Category = singlePlayerOptions,
                            Value = Mode.LocalEasy,
                        },
                    new SelectorItem
                        {
                            Name = "AI - NORMAL",
                            Category = singlePlayerOptions,
                            Value = Mode.LocalNormal
                        },
                    new SelectorItem
                        {
                            Name = "AI - HARD",
                            Category = singlePlayerOptions,
                            Value = Mode.LocalHard
                        },

						new SelectorItem
						{
							Name = "AI - INSANE",
							Category = singlePlayerOptions,
							Value = Mode.LocalInsane,
							UiInfo = new SelectorButtonUiInfo()
							{
								IsInsane = true
							}
						},

                    new SelectorItem
                        {
                            Name = "FRIEND",
                            Category = multiplayerOptions,
                            Value = Mode.Friend
                        },
                    new SelectorItem
                        {
                            Name = "MATCH ME",
                            Category = multiplayerOptions,
                            Value = Mode.MatchMe
                        }
                };
            // Selection 1 is "AI - NORMAL". This is only a starting value; the loop at the end of
            // the constructor replaces it with the saved preference.
            _enemyOptions = new RowSelectorControl(this, container, "AGAINST", enemyOptionsItems, true)
                {
                    RelativePositionInVixels = new Vector2(99, rowPosition),
                    Selection = 1
                };

			// && binds tighter than ||, so the last clause reads (no wins AND at most 15 minutes
			// played). The tip is hidden if any of these holds: it was already shown, the device
			// is offline, the user is already signed in, or the player is that new. Both branches
			// advance rowPosition by the same amount, so the tip never shifts the rows below it.
			if (PlatformDependencies.Settings.MultiplayerTooltipShown || !PlatformDependencies.Networking.IsOnline || PlatformDependencies.Settings.UserId != null || StatsManager.Instance.Wins <= 0 && StatsManager.Instance.TimePlayedInSeconds/60 <= 15)
			{
				rowPosition += _enemyOptions.HeightInVixels + 25;
			}
			else
			{
                // Parented to the opponent row rather than the container, so its position is
                // relative to that row and it can be removed on its own.
                var tip = new NineGrid(this, _enemyOptions, SpriteSheet.GetSheet("NewGame").GetSprite("Tip"));
                tip.GridRatio = 0.4f;
                // Sized from the longer of its two text lines, plus 100 vixels of padding.
                tip.WidthInVixels = GameOptionHelpers.MeasureStringInVixels(FontManager.Instance.GetFont(FontSize.Small), "AND SAVE YOUR PROGRESS TO THE CLOUD", ResolutionProvider).X + 100;
                tip.HeightInVixels *= 1.1f;
                // A negative Y places the bubble above the row, overlapping it by 35 vixels; x =
                // 228 offsets it to the right of the row's start.
                tip.RelativePositionInVixels = new Vector2(228, -tip.HeightInVixels + 35);
                tip.Opacity = 0;

				var tipText = new TextBlock(this, tip, "TRY MULTIPLAYER TO EARN DOUBLE XP", FontSize.Small, UIConstants.TextColor);
				tipText.Alignment = TextAlignment.Center;
                tipText.RelativePositionInVixels = new Vector2(tipText.Parent.WidthInVixels/2, tipText.Parent.HeightInVixels/2 - tipText.HeightInVixels - 13);
                
				tipText = new TextBlock(this, tip, "AND SAVE YOUR PROGRESS TO THE CLOUD", FontSize.Small, UIConstants.TextColor);
				tipText.Alignment = TextAlignment.Center;
				tipText.RelativePositionInVixels = new Vector2(tipText.Parent.WidthInVixels / 2, tipText.Parent.HeightInVixels / 2 - 13);

				// Fades from opacity 0 to 1 while a bounce-eased animation moves it from (0,-400)
				// to zero, both over one second.
				new ControlOpacityAnimation(tip, TimeSpan.FromSeconds(1), 0, 1).Start();
                var tipAnimation = new ControlPositionAnimation(tip, TimeSpan.FromSeconds(1), new Vector2(0, -400), Vector2.Zero);
                tipAnimation.EaseFunction = EaseFunction.Bounce;
                tipAnimation.Start();

                _enemyOptions.Button.IsHighlighted = true;
                // The first time the row is invoked, the tip is marked as shown in settings and
                // saved, so the constructor skips it on later visits. The highlight is then
                // cleared, and the tip fades out over half a second and removes itself.
                _enemyOptions.Invoked += (s, e) =>
                                             {
                                                 PlatformDependencies.Settings.MultiplayerTooltipShown = true;
                                                 PlatformDependencies.Settings.SaveChanges();

                                                 _enemyOptions.Button.IsHighlighted = false;
                                                 new SequentialAnimations(
                                                     new ControlOpacityAnimation(tip, TimeSpan.FromSeconds(0.5), 1, 0),
                                                     new RemoveControlAnimation(tip))
                                                     .Start();
                                             };

				rowPosition += _enemyOptions.HeightInVixels + 25;
			}
            
            var mapOptions = GameOptionHelpers.GetMapOptions();
            // Restores the last saved map index, which OnCreateGame writes only for non-MatchMe
            // games.
            _mapSelector = new RowSelectorControl(this, container, "MAP", mapOptions, true)
                                {
                                    RelativePositionInVixels = new Vector2(99, rowPosition),
                                    Selection = PlatformDependencies.Settings.PreferredMapIndex
                                };

            var randomMapOptions = new List<SelectorItem>
                                       {
                                           new SelectorItem { Name = "Random" }
                                       };
            _randomMapSelector = new RowSelectorControl(this, container, "MAP", randomMapOptions, false)
                                     {
                                         RelativePositionInVixels = new Vector2(99, rowPosition),
                                         Selection = 0,
                                         IsVisible = false
                                     };

            // Advances only once because both map rows occupy the same slot.
            rowPosition += _mapSelector.HeightInVixels + 25;

            var heroOptions = GameOptionHelpers.GetHeroes();
            // Hero, perk and skin rows all restore their saved index from settings; OnCreateGame
            // saves all four on every create.
            _heroSelector = new RowSelectorControl(this, container, "HERO", heroOptions, true)
                                {
                                    RelativePositionInVixels = new Vector2(99, rowPosition),
                                    Selection = PlatformDependencies.Settings.PreferredHeroIndex
                                };


            rowPosition += _heroSelector.HeightInVixels + 25;
            var activePerkOptions = GameOptionHelpers.GetActivePerkOptions();
            _activePerkSelector =
                new RowSelectorControl(this, container, "ACTIVE PERK", activePerkOptions, true)
                    {
                        RelativePositionInVixels = new Vector2(99, rowPosition),
                        Selection = PlatformDependencies.Settings.PreferredActivePerkIndex
                    };

            rowPosition += _activePerkSelector.HeightInVixels + 25;

            var passivePerkOptions = GameOptionHelpers.GetPassivePerkOptions();
            _passivePerkSelector =
                new RowSelectorControl(this, container, "PASSIVE PERK", passivePerkOptions, true)
                    {
                        RelativePositionInVixels = new Vector2(99, rowPosition),
                        Selection = PlatformDependencies.Settings.PreferredPassivePerkIndex
                    };

            rowPosition += _passivePerkSelector.HeightInVixels + 25;

            var skinOptions = SkinUiInfo.GetSkinSelectorItems();
            _skinSelector =
                new RowSelectorControl(this, container, "UNIT SKIN", skinOptions, true)
                    {
                        RelativePositionInVixels = new Vector2(99, rowPosition),
                        Selection = PlatformDependencies.Settings.PreferredSkinIndex
                    };

            // Leaves a wider gap (37.5 instead of 25) above the Create Game button.
            rowPosition += _skinSelector.HeightInVixels + 37.5f;

            _createGameButton = new MenuButton(this, container, "CREATE GAME")
                                    {
                                        RelativePositionInVixels = new Vector2(92, rowPosition),
                                    };

            // 70 vixels of bottom padding below the button.
            container.HeightInVixels = rowPosition + _createGameButton.HeightInVixels + 70;


            _createGameButton.Clicked += OnCreateGame;

            // Multiplayer choices need a signed-in user. Without a UserId the row snaps back to
            // index 0 ("AI - EASY") and the login popup opens.
            _enemyOptions.SelectionChanged += delegate(object s, SelectorItem e)
                                                  {
                                                      var mode = ((Mode) _enemyOptions.SelectedItem.Value);
                                                      if ((mode == Mode.MatchMe || mode == Mode.Friend) &&
                                                          !PlatformDependencies.Settings.UserId.HasValue)
                                                      {
                                                          _enemyOptions.Selection = 0;
                                                          var popup = LogInPopup.Show(this);
                                                          
                                                          EventHandler closed = null;
                                                          // The handler is declared first and assigned
                                                          // afterwards so the lambda can refer to the
                                                          // variable. If the user did sign in, the originally
                                                          // chosen item e is selected again so the multiplayer
                                                          // choice can go through.
                                                          closed = (sender, args) =>
                                                                       {
                                                                           if (PlatformDependencies.Settings.UserId.
                                                                               HasValue)
                                                                           {
                                                                               _enemyOptions.SelectedItem = e;
                                                                           }
                                                                       };

                                                          popup.Closed += closed;
                                                      }
                                                      else
                                                      {
                                                          SwitchMode(mode);
                                                      }
                                                  };

            // PreferredEnemyIndex holds a Mode value, not a list position, so this searches for
            // it. For example, a stored 4 (LocalHard) matches the third item, index 2. If nothing
            // matches, the first item is used.
            var preferredModeSelectorItem = 0;
            for (var i = 0; i < enemyOptionsItems.Count; i++)
            {
                if ((int) enemyOptionsItems[i].Value == PlatformDependencies.Settings.PreferredEnemyIndex)
                {
                	preferredModeSelectorItem = i;
                	break;
                }
            }

            _enemyOptions.Selection = preferredModeSelectorItem;
            // Taken after all lists are built, so Update rebuilds them only for XP gained later.
            _currentXp = EarnableManager.Instance.Xp;
        }

        /// <summary>
        /// Runs on the UI thread: it builds the round state and starts the mode-specific creation
        /// in the background. The result is consumed in Update.
        /// </summary>
        void OnCreateGame(object sender, TimedEventArgs timedEventArgs)
        {
            // This check comes before the enabled check, so an offline multiplayer attempt only
            // shows a dialog and leaves the button usable.
            if ((_mode == Mode.Friend || _mode == Mode.MatchMe) && !PlatformDependencies.Networking.IsOnline)
            {
                new DialogPopup(this, "GO ONLINE", "Connect to a network to play a multiplayer game.");
                return;
            }

            if (!_createGameButton.IsEnabled)
                return;

            // Disabling the button blocks a second tap from starting another task. It is
            // re-enabled only when an error popup closes.
            _createGameButton.IsEnabled = false;

            // MatchMe ignores the map row, which is hidden in that mode, and uses a random map.
            var mapUiName = _mode != Mode.MatchMe
                                      ? GameOptionHelpers.GetMapName(_mapSelector.Selection)
                                      : GameOptionHelpers.GetRandomMap();
            var mapCanonicalName = ComputeMapCanonicalName(mapUiName);

            // The "?" opponent name stays in place unless the creation path replaces it with an AI
            // or server name.
            var roundState = new RoundState
                                 {
                                     CurrentState = GameGenerator.GenerateGame(mapCanonicalName),
                                     OpponentName = "?",
                                     RuleSetVerion = GameConfig.Instance.CurrentRuleSetVersion
                                 };

            // Player 0 gets the human's choices by default. The local and MatchMe paths may move
            // them to slot 1 later.
            roundState.CurrentState.PlayerStats[0].HeroUnit =
                (UnitType)_heroSelector.SelectedItem.Value;
            roundState.CurrentState.PlayerStats[0].ActivePerk =
                (ActivePerk) _activePerkSelector.SelectedItem.Value;
            roundState.CurrentState.PlayerStats[0].PassivePerk =
                (PassivePerk) _passivePerkSelector.SelectedItem.Value;
            roundState.CurrentState.PlayerStats[0].Skin =
                (Skin) _skinSelector.SelectedItem.Value;
            Logger.Instance.LogEvent(
                InstrumentationConstants.NewGameAction,
                new KeyValuePair<string, string>(
                    InstrumentationConstants.ActivePerkParameter,
                    roundState.CurrentState.PlayerStats[0].ActivePerk.ToString()),
                new KeyValuePair<string, string>(
                    InstrumentationConstants.PassivePerkParameter,
                    roundState.CurrentState.PlayerStats[0].PassivePerk.ToString()),
                new KeyValuePair<string, string>(
                    InstrumentationConstants.HeroParameter,
                    roundState.CurrentState.PlayerStats[0].HeroUnit.ToString()),
				new KeyValuePair<string, string>(
					InstrumentationConstants.SkinParameter,
					roundState.CurrentState.PlayerStats[0].Skin.ToString()),
                new KeyValuePair<string, string>(
                    InstrumentationConstants.GameModeParameter,
                    _mode.ToString()),
                new KeyValuePair<string, string>(
                    InstrumentationConstants.MapParameter,
                    mapCanonicalName));

            // Each branch runs its async method on the thread pool. Those methods read the
            // selector values again from that thread.
            switch (_mode)
            {
                case Mode.LocalEasy:
                    _createGameTask = Task.Run(async () => await CreateLocalGame(roundState, AiSkillLevel.Easy));
                    break;
                case Mode.LocalNormal:
                    _createGameTask = Task.Run(async () => await CreateLocalGame(roundState, AiSkillLevel.Normal));
					break;
				case Mode.LocalHard:
					_createGameTask = Task.Run(async () => await CreateLocalGame(roundState, AiSkillLevel.Hard));
					break;
				case Mode.LocalInsane:
					_createGameTask = Task.Run(async () => await CreateLocalGame(roundState, AiSkillLevel.Insane));
                    break;
                case Mode.Friend:
                    _createGameTask = Task.Run(async () => await CreateFriendGame(roundState));
                    break;
                case Mode.MatchMe:
                    _createGameTask = Task.Run(async () => await CreateMatchMeGame(roundState, mapCanonicalName));
                    break;
            }

            // save for next loading
            if (_mode != Mode.MatchMe)
                PlatformDependencies.Settings.PreferredMapIndex = _mapSelector.Selection;
            // Friend mode is not stored, so the screen never restores straight into a friend game
            // that would need a contact. MatchMe likewise leaves the saved map index unchanged.
            if (_mode != Mode.Friend)
                PlatformDependencies.Settings.PreferredEnemyIndex = (int) _enemyOptions.SelectedItem.Value;
            PlatformDependencies.Settings.PreferredActivePerkIndex = _activePerkSelector.Selection;
            PlatformDependencies.Settings.PreferredPassivePerkIndex = _passivePerkSelector.Selection;
            PlatformDependencies.Settings.PreferredHeroIndex = _heroSelector.Selection;
            PlatformDependencies.Settings.PreferredSkinIndex = _skinSelector.Selection;
            PlatformDependencies.Settings.SaveChanges();
        }

        /// <summary>
        /// Runs every frame: it refreshes unlockable lists when XP changes and finishes a completed
        /// creation task.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // A change in XP can change which heroes, perks and skins are offered, so those four
            // lists are rebuilt. Selection indexes are not reset here.
            if (EarnableManager.Instance.Xp != _currentXp)
            {
                _currentXp = EarnableManager.Instance.Xp;
                _heroSelector.Items = GameOptionHelpers.GetHeroes();
                _activePerkSelector.Items = GameOptionHelpers.GetActivePerkOptions();
                _passivePerkSelector.Items = GameOptionHelpers.GetPassivePerkOptions();
                _skinSelector.Items = SkinUiInfo.GetSkinSelectorItems();
            }

            // IsCompleted is true on success, on failure and on cancellation, so every outcome is
            // handled in this block.
            if (_createGameTask != null && _createGameTask.IsCompleted)
            {
                try
                {
                    // Reading Result of a faulted task throws an AggregateException that wraps the
                    // real error. The first catch therefore inspects InnerException.
                    var roundState = _createGameTask.Result;
                    BackgroundScreen.HandleBack(false, false);
                    ScreenManager.AddScreen(new PlayGameScreen(roundState, _partialActions));

                    // For friend games where the contact has an email address, opens an email
                    // draft inviting them. Contacts chosen only by public id get no email.
                    if (_mode == Mode.Friend && _opponent.Email != null)
                        PlatformDependencies.Navigation.NewEmail("Play Steel Tactics with me", _opponent.Email,
                                                                 "I just invaded your territory in Steel Tactics, a new game for iPhone, Android, and Windows Phone. You can download it for free and play for your turn. Just visit http://www.tankgame.example/download. If you use this email address to sign in, you'll see your game waiting for you.");
                }
                catch (AggregateException e)
                {
                    // An UpdateRequiredException from the task gets the update-required message;
                    // any other failure gets a network message. Either way, closing the popup
                    // re-enables the button.
                    if (e.InnerException is UpdateRequiredException)
                    {
                        var popup = new DialogPopup(this, "ERROR", "You must update Steel Tactics before creating any new games.");
                        popup.Closed += (o, eventArgs) => _createGameButton.IsEnabled = true;
                    }
                    else
                    {
                        var popup = new DialogPopup(this, "ERROR", "There was an error creating the game. Please check your network connection and try again.");
                        popup.Closed += (o, eventArgs) => _createGameButton.IsEnabled = true;
                    }
                }
                catch (UpdateRequiredException)
                {
                    // Handles the same exception when it is thrown directly rather than wrapped,
                    // for example from the code after Result.
                    var popup = new DialogPopup(this, "ERROR", "You must update Steel Tactics before creating any new games.");
                    popup.Closed += (o, eventArgs) => _createGameButton.IsEnabled = true;
                }
                catch
                {
                    // Covers any other exception thrown while opening the play screen.
                    var popup = new DialogPopup(this, "ERROR", "There was an error creating the game. Please check your network connection and try again.");
                    popup.Closed += (o, eventArgs) => _createGameButton.IsEnabled = true;
                }
                finally
                {
                    // Cleared on every path so the outcome is handled once. A failed create can be
                    // retried because the button comes back on.
                    _createGameTask = null;
                }
            }
        }

        /// <summary>
        /// Builds an AI game entirely on the device, with a new random id. The game is saved to the
        /// local store before the task completes.
        /// </summary>
        async Task<RoundState> CreateLocalGame(RoundState roundState, AiSkillLevel skillLevel)
        {
            roundState.IsAiOpponent = true;
            roundState.AiSkillLevel = skillLevel;
            roundState.OpponentName = UIConstants.AiUserName;
            roundState.GameId = Guid.NewGuid();

            // Random sides
            var humanIndex = 1;
            // Assuming NextByte is uniform over 0..255, values 129..255 (127 of 256 outcomes) put
            // the human in slot 1. The human's choices are copied there, and slot 0's skin goes
            // back to Default because OnCreateGame had given it the human's skin.
            if (_rand.NextByte() > 128)
            {
                roundState.PlayerIndex = 1;
                roundState.CurrentState.PlayerStats[1].HeroUnit = (UnitType)_heroSelector.SelectedItem.Value;
                roundState.CurrentState.PlayerStats[1].ActivePerk = (ActivePerk)_activePerkSelector.SelectedItem.Value;
                roundState.CurrentState.PlayerStats[1].PassivePerk = (PassivePerk)_passivePerkSelector.SelectedItem.Value;
                roundState.CurrentState.PlayerStats[1].Skin = (Skin)_skinSelector.SelectedItem.Value;
                roundState.CurrentState.PlayerStats[0].Skin = Skin.Default;
                humanIndex = 0;
            }

            // Select AI options
			var aiLevelInfo = LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp);
			// humanIndex always ends up as the slot that did not receive the human's selections: 1
			// by default, 0 after a swap. That is the slot AiGameOptionsSelector fills, scaled by
			// the human's XP level and the chosen skill.
			AiGameOptionsSelector.SelectOptions(roundState.CurrentState.PlayerStats[humanIndex], aiLevelInfo, skillLevel);

            // Persist
            await PlatformDependencies.GameStore.SaveGame(roundState.GameId, roundState);

            return roundState;
        }

        /// <summary>
        /// Creates the game on the server only when there is a signed-in user and a contact with
        /// either an email or a non-empty public id. Otherwise the locally generated state is
        /// returned unchanged, with no game id set here.
        /// </summary>
        async Task<RoundState> CreateFriendGame(RoundState roundState)
        {
            if (_opponent != null && (_opponent.Email != null || _opponent.PublicId != Guid.Empty) &&
                PlatformDependencies.Settings.UserId != null)
            {
                var mapUiName = GameOptionHelpers.GetMapName(_mapSelector.Selection);
                var gameSummary = await NetworkOperations.CreateGame(PlatformDependencies.Settings.UserId.Value, _opponent,
                                                                     roundState.CurrentState.Map.CanonicalName, roundState.CurrentState);
                // The server's summary decides the game id, the displayed opponent name and which
                // side this user plays.
                roundState.GameId = gameSummary.GameId;
                roundState.OpponentName = gameSummary.OpponentName;
                roundState.PlayerIndex = gameSummary.PlayerIndex;
            }

            return roundState;
        }

        /// <summary>
        /// Resolves a display map name to its canonical name for the current rule set. If the map
        /// has variation groups, it appends '*' followed by one character per group, naming the
        /// chosen variation; for two groups the result looks like "name*02".
        /// </summary>
        private static string ComputeMapCanonicalName(string mapUiName)
        {
            var mapCanonicalName = MapManager.Instance.ConvertToCanonicalName(mapUiName, GameConfig.Instance.CurrentRuleSetVersion);

            // Compute map variations
            var map = MapManager.Instance.GetMapByCanonicalName(mapCanonicalName);
            var variationGroups = map.VariationGroups;
            // Maps without variation groups return the plain canonical name with no '*'.
            if (variationGroups != null && variationGroups.Count > 0)
            {
                var rand = new Random();

                mapCanonicalName += '*';

                foreach (var variationGroup in variationGroups)
                {
                    // Weighted pick: a number in [0, total) is drawn, and the first variation
                    // whose running weight sum exceeds it wins. With weights 3 and 1, draws 0–2
                    // select variation 0 and a draw of 3 selects variation 1, a 3:1 ratio.
                    var totalWeight = variationGroup.Variations.Sum(v => v.Weight);
                    var selectedWeight = rand.Next(totalWeight);
                    var selectedVariation = 0;
                    var accumulatedWeight = 0;
                    foreach (var variation in variationGroup.Variations)
                    {
                        accumulatedWeight += variation.Weight;
                        if (accumulatedWeight > selectedWeight)
                            break;
                        selectedVariation++;
                    }
                    // If no variation's running sum exceeds the draw, the loop ends with
                    // selectedVariation equal to Count, and variation 0 is used instead. This
                    // happens, for example, when all weights are zero: Next(0) returns 0 and no
                    // sum is ever greater than 0.
                    if (selectedVariation >= variationGroup.Variations.Count)
                        selectedVariation = 0;
                    // Written as the character '0' plus the index, so index 2 is appended as '2'.
                    mapCanonicalName += (char) ('0' + selectedVariation);
                }
            }
            return mapCanonicalName;
        }

        /// <summary>
        /// With a signed-in user, first asks the server for an open game to join. If there is none,
        /// a new open game is posted with the locally generated state and the given map. Without a
        /// UserId the local state is returned unchanged.
        /// </summary>
        async Task<RoundState> CreateMatchMeGame(RoundState roundState, string mapCanonicalName)
        {
            if (PlatformDependencies.Settings.UserId != null)
            {
                // A non-null result replaces the locally generated state entirely; the joining
                // player always takes slot 1.
                var createGameAction = await NetworkOperations.MatchMe(PlatformDependencies.Settings.UserId.Value);

                if (createGameAction != null)
                {
                    // Found a game
                    roundState = createGameAction;

                    // The human's choices move to slot 1, and slot 0's skin is set to Default.
                    roundState.CurrentState.PlayerStats[1].HeroUnit = (UnitType)_heroSelector.SelectedItem.Value;
                    roundState.CurrentState.PlayerStats[1].ActivePerk = (ActivePerk)_activePerkSelector.SelectedItem.Value;
                    roundState.CurrentState.PlayerStats[1].PassivePerk = (PassivePerk)_passivePerkSelector.SelectedItem.Value;
                    roundState.CurrentState.PlayerStats[1].Skin = (Skin)_skinSelector.SelectedItem.Value;
                    roundState.CurrentState.PlayerStats[0].Skin = Skin.Default;

                    // The join is recorded as a partial action, saved against the game id and
                    // current move number. It is also kept in _partialActions, which Update passes
                    // on to PlayGameScreen.
                    var action = new JoinGameAction
                    {
                        ActivePerk = roundState.CurrentState.PlayerStats[1].ActivePerk,
                        PassivePerk = roundState.CurrentState.PlayerStats[1].PassivePerk,
                        HeroType = roundState.CurrentState.PlayerStats[1].HeroUnit,
                        Skin = roundState.CurrentState.PlayerStats[1].Skin
                    };
                    _partialActions = new List<GameAction> { action };
                    await PlatformDependencies.GameStore.SavePartialActions(roundState.GameId, roundState.CurrentState.MoveNumber, _partialActions);
                }
                else
                {
                    // Create a new game
                    var gameSummary = await NetworkOperations.CreateGame(PlatformDependencies.Settings.UserId.Value, null, mapCanonicalName, roundState.CurrentState);
                    // Passing a null opponent asks the server to create an open game; the summary
                    // returns the id, the opponent name and this user's side.
                    roundState.GameId = gameSummary.GameId;
                    roundState.OpponentName = gameSummary.OpponentName;
                    roundState.PlayerIndex = gameSummary.PlayerIndex;
                }
            }

            return roundState;
        }

        /// <summary>
        /// Called from the opponent row's SelectionChanged. It resets the opponent and shows the
        /// map row that fits the new mode.
        /// </summary>
        void SwitchMode(Mode selectedMode)
        {
            _mode = selectedMode;
            // Choosing Friend does not enter Friend mode right away. The screen acts as a normal
            // AI game showing "AI" until the popup reports a contact. If the popup reports no
            // contact, it stays in that AI state.
            if (_mode == Mode.Friend)
            {
                _opponent = null;
                _mode = Mode.LocalNormal;
                _enemyOptions.OverrideDisplayValue("AI");
                var popup = new SelectOpponentPopup(this);
                popup.OpponentSelected += (sender, args) =>
                                              {
                                                  if (args != null)
                                                  {
                                                      SetOpponent(args.Opponent);
                                                  }
                                              };
            }
            else
            {
                _opponent = null;
            }
            // Only MatchMe shows the fixed "Random" map row in place of the map list.
            _mapSelector.IsVisible = _mode != Mode.MatchMe;
            _randomMapSelector.IsVisible = _mode == Mode.MatchMe;
        }

        /// <summary>
        /// Enters Friend mode with the given contact and shows the contact's text in the opponent
        /// row. Friend mode shows the map list, not the random row.
        /// </summary>
        public void SetOpponent(Contact contact)
        {
            _mode = Mode.Friend;
            _opponent = contact;
            _enemyOptions.OverrideDisplayValue(_opponent.ToString());
            _mapSelector.IsVisible = _mode != Mode.MatchMe;
            _randomMapSelector.IsVisible = _mode == Mode.MatchMe;
        }

        /// <summary>
        /// Extra display data for a selector item; IsInsane is set only on the "AI - INSANE" entry.
        /// </summary>
        public class SelectorButtonUiInfo : UiInfo
        {
            public bool IsInsane;
        }
    }
}

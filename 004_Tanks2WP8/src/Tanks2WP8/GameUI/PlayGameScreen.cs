/*
 * Runs one round of a two-player turn-based tank match. It first replays the opponent's last
 * actions as animations, then restores any saved partial actions of the local turn. It then lets
 * the player build a turn through map touches, HUD buttons and perk pickers, and submits it to
 * local storage for AI games or to the network for human games. The private Mode property is the
 * state machine: input handlers check it before acting, and Update polls the background tasks
 * (move submission, AI turn, play-for-me) each frame and moves the mode on when they finish. A
 * TurnBuilder over a cloned game state is rebuilt whenever the round state changes, and map
 * controls are regenerated after every action so touch handlers attach to the current controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using MelneLor.Sounds;
using Tanks2WP8.Menus;
using Tanks2WP8.AI;
using Tanks2Engine.AI;
using Tanks2Engine.Game;
using Tanks2Engine.Utilities;
using Tanks2Engine.Actions;
using Tanks2Engine.Units;
using Tanks2Engine.Earnables;
using Tanks2Engine.Objectives;
using Tanks2Engine.Perks;
using Tanks2Engine.Config;
using Tanks2Engine.Maps;
using Tanks2WP8.Maps;
using Tanks2WP8.Earnables;
using Tanks2WP8.Notifications;
using Tanks2WP8.Platform;
using Tanks2WP8.Networking;
using Tanks2WP8.Contacts;
using Tanks2WP8.Stats;
using Tanks2WP8.Constants;

namespace Tanks2WP8.GameUI
{
	/// <summary>
	/// Hosts the map and HUD controls as children; all game logic goes through the TurnBuilder and
	/// the static managers.
	/// </summary>
	public class PlayGameScreen : ControlBasedScreen
	{
		/// <summary>
		/// Set by play-for-me; when the replay of partial actions reaches its end, this flag makes
		/// the screen submit the turn on its own, and it is then cleared.
		/// </summary>
		private bool _autoPlay;
		/// <summary>
		/// Snapshot of the round; after a submission or an AI turn it is replaced by a new
		/// RoundState object rather than edited in place.
		/// </summary>
		private RoundState _roundState;

		private readonly MapControl _map;
		private GameMode _mode;
		/// <summary>
		/// Mode as it stood at the end of the previous Update; ModeIsStable compares against it, so
		/// a mode change made by any handler blocks touch handlers until the next Update has run.
		/// </summary>
		private GameMode _modeOnLastUpdate;
		/// <summary>
		/// Rebuilt from a clone of either PreviousState (during opponent replay) or CurrentState;
		/// the HUD is always handed the same instance.
		/// </summary>
		private TurnBuilder _turnBuilder;
		private readonly HudControl _hud;

		/// <summary>
		/// These three tasks are started by handlers and only checked for completion in Update.
		/// </summary>
		private Task _playMoveTask;
		private Task<GameData> _aiMoveTask;
		private Task<GameData> _playForMeTask;
		private readonly FastRandom _rand = new FastRandom();
		/// <summary>
		/// Position in _roundState.PreviousActions during opponent replay; it is advanced before
		/// each action's animation starts.
		/// </summary>
		private int _playBackIndex;
		/// <summary>
		/// While non-null, Update does not finish a completed submission, so the screen stays in
		/// SubmittingMove until the prompt closes.
		/// </summary>
		private DialogPopup _notificationsPrompt;
		/// <summary>
		/// Saved actions of the local turn, used once the opponent replay ends and cleared by
		/// AdvanceToCurrentState.
		/// </summary>
		private List<GameAction> _partialActions;

		/// <summary>
		/// Builds the map from the round's canonical map name, sizes the HUD to match it, wires the
		/// HUD events and then loads the round state.
		/// </summary>
		public PlayGameScreen(RoundState roundState, List<GameAction> partialActions)
		{
			Logger.Instance.LogEvent("GoToPlayGameScreen");
			_partialActions = partialActions;
			//Desired gesture
			this.EnabledGestures = GestureType.Hold | GestureType.Tap | GestureType.HorizontalDrag;
            
            // The map UI is looked up by the canonical name stored in the game state.
            _map = new MapControl(this, null, MapUIManager.Instance.GetMapUI(MapManager.Instance.GetMapByCanonicalName(roundState.CurrentState.Map.CanonicalName)))
            {
                WidthInVixels = ResolutionProvider.SizeInVixels.X,
                HeightInVixels = ResolutionProvider.SizeInVixels.Y
            };

			// The third argument is true only when the round has a non-empty game id.
			_hud = new HudControl(this, roundState.OpponentName, roundState.GameId != Guid.Empty, roundState.IsAiOpponent, roundState.PlayerIndex, roundState.GameId, roundState.Messages)
			{
				WidthInVixels = _map.WidthInVixels,
				HeightInVixels = _map.HeightInVixels
			};
			_hud.Play += OnPlayButtonPress;
			_hud.Back += (s, e) => ScreenManager.HandleBack(false);
			_hud.ShowState += OnShowState;
			_hud.ActivePerk += OnActivePerk;
			_hud.ShowMessaging += OnShowMessaging;

			// Unsubscribed in Unload; the singleton would otherwise keep a reference to this
			// screen.
			NotificationManager.Instance.MovePlayed += OnMoveToastReceived;
				
			// Must come after _map and _hud exist, because it creates map controls and assigns
			// _hud.TurnBuilder.
			UpdateRoundState(roundState, partialActions);
			RecentContactManager.Instance.AddRecentContact(roundState.OpponentPublicId, roundState.OpponentName);
		}

		/// <summary>
		/// When a move notification arrives for this same game, the screen replaces itself with a
		/// LoadGameScreen to pick up the new state. Nothing happens if no user id is stored or
		/// while the messaging popup is open.
		/// </summary>
		private void OnMoveToastReceived(object sender, MovePlayedEventArgs movePlayedEventArgs)
		{
			if (movePlayedEventArgs.GameId == _roundState.GameId)
			{
				if (PlatformDependencies.Settings.UserId != null && Mode != GameMode.ShowingMessaging)
				{
					ScreenManager.RemoveScreen(this);
					ScreenManager.AddScreen(new LoadGameScreen(PlatformDependencies.Settings.UserId.Value, _roundState.GameId, false, _roundState.CurrentState.Map.CanonicalName, _roundState.OpponentName, null));
				}
			}
		}

		/// <summary>
		/// Resets the global animation speed, since taps during replays may have raised it as high
		/// as 8.
		/// </summary>
		public override void Unload()
		{
			base.Unload();

			NotificationManager.Instance.MovePlayed -= OnMoveToastReceived;

			Animation.AnimationSpeed = 1.0f;
		}

		/// <summary>
		/// Each frame, finishes whichever background task belongs to the current mode, then updates
		/// which HUD buttons are enabled.
		/// </summary>
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			switch (Mode)
			{
				case GameMode.SubmittingMove:
				{
					// Waits for both the task and any notifications prompt, so the prompt is not
					// disturbed by the state change.
					if ((_notificationsPrompt == null) && (_playMoveTask != null) && _playMoveTask.IsCompleted)
					{
						// A failed submission shows an error, and closing it leaves the screen.
						if (_playMoveTask.IsFaulted)
						{
							var popup = new DialogPopup(this, "ERROR", "There was an error submitting your move. Please check your network connection and try again.");
							popup.Closed += (o, eventArgs) => HandleBack(false);
						}
						else
						{
							// The turn was submitted, so the saved partial actions are deleted
							// without waiting.
							Task.Run(async () =>
							{
								await PlatformDependencies.GameStore.DeletePartialActions(_roundState.GameId);
							});

							// The submitted game becomes CurrentState and the old current state
							// becomes PreviousState; PreviousActions is null, so reloading this
							// state does not replay anything.
							_roundState = new RoundState
							{
								CurrentState = _turnBuilder.Game.Clone(),
								PreviousState = _roundState.CurrentState.Clone(),
								PreviousActions = null,
								GameId = _roundState.GameId,
								OpponentName = _roundState.OpponentName,
								OpponentPublicId = _roundState.OpponentPublicId,
								IsAiOpponent = _roundState.IsAiOpponent,
								AiSkillLevel = _roundState.AiSkillLevel,
								PlayerIndex = _roundState.PlayerIndex,
								RuleSetVerion = _roundState.RuleSetVerion,
								LastPlayed = _roundState.LastPlayed,
                                Messages = _roundState.Messages,
                                OpponentWins = _roundState.OpponentWins,
                                OpponentLosses = _roundState.OpponentLosses,
                                OpponentSecondsPlayed = _roundState.OpponentSecondsPlayed
							};

							// The current player is now the AI, so AdvanceToCurrentState sets
							// AiPlaying and starts the AI task, or shows the game-over popup if
							// the game ended.
							if (_roundState.IsAiOpponent)
							{
								AdvanceToCurrentState(null);
							}
							else
							{
								Mode = GameMode.OtherPlayersMove;
								// For human games the screen just waits; a finished game shows the
								// result popup at once.
								if (_turnBuilder.Game.Status != GameStatus.InProgress)
								{
									ShowGameOverPopup(true);
								}
							}
						}

						// Cleared so this block runs once per submission.
						_playMoveTask = null;
					}
					break;
				}

				case GameMode.AiPlaying:
				{
					// _aiMoveTask is assigned in AdvanceToCurrentState right after Mode becomes
					// AiPlaying.
					if (_aiMoveTask.IsCompleted)
					{
						var gameState = _aiMoveTask.Result;
						// A null result is how ComputeAiResults reports a caught exception.
						if (gameState == null)
						{
							_aiMoveTask = null;
							Mode = GameMode.OtherPlayersMove;
							var errorPopup = new DialogPopup(this, "ERROR", "The computer could not play its turn. Please try again.");
							errorPopup.Closed += (o, eventArgs) => HandleBack(false);
							break;
						}
                        // The AI's actions are copied before AdvanceToNextTurn changes the game;
                        // the copy becomes PreviousActions and is replayed to the player.
                        var actions = new List<GameAction>(gameState.ActionsPlayed);
						// The AI's turn is advanced with false, the value PlayTurn passes when the
						// player does not resign.
						gameState.AdvanceToNextTurn(false);
						// The pre-move state becomes PreviousState, so SimulateOpponentActions can
						// replay the AI's actions from it.
						_roundState = new RoundState
						{
							CurrentState = gameState,
							PreviousState = _roundState.CurrentState,
                            PreviousActions = actions,
							GameId = _roundState.GameId,
							OpponentName = _roundState.OpponentName,
							OpponentPublicId = _roundState.OpponentPublicId,
							AiSkillLevel = _roundState.AiSkillLevel,
							IsAiOpponent = true,
							PlayerIndex = _roundState.PlayerIndex,
							RuleSetVerion = GameConfig.Instance.CurrentRuleSetVersion,
                            Messages = _roundState.Messages,
                            LastPlayed = DateTime.UtcNow,
                            OpponentWins = _roundState.OpponentWins,
                            OpponentLosses = _roundState.OpponentLosses,
                            OpponentSecondsPlayed = _roundState.OpponentSecondsPlayed
						};
						_aiMoveTask = null;

                        // Saved in the background without waiting, so replay starts at once.
                        Task.Run(async () =>
                        {
                            await PlatformDependencies.GameStore.SaveGame(_roundState.GameId, _roundState);
                        });

						// Animates the AI's turn from PreviousState; when it ends, control passes
						// to AdvanceToCurrentState.
						SimulateOpponentActions();
					}
					break;
				}

				case GameMode.PlayingForMe:
				{
					// Play-for-me yields a whole turn of actions for the player, computed on top
					// of what was already played.
					if (_playForMeTask.IsCompleted)
					{
						var game = _playForMeTask.Result;
						// Null means the AI failed; auto-submit is cancelled and the player gets
						// the turn back.
						if (game == null)
						{
							_playForMeTask = null;
							_autoPlay = false;
							Mode = GameMode.ReadyToMove;
							new DialogPopup(this, "ERROR", "Your turn could not be played for you. Please try again.");
							break;
						}
                        // Saved as partial actions so the computed turn survives leaving the
                        // screen.
                        Task.Run(async () =>
                            {
                                await PlatformDependencies.GameStore.SavePartialActions(_roundState.GameId, game.MoveNumber, game.ActionsPlayed);
                            });
						// The round state is unchanged, so with a non-empty list UpdateRoundState
						// rebuilds the TurnBuilder from CurrentState and replays these actions; at
						// the end _autoPlay submits the turn.
						UpdateRoundState(_roundState, game.ActionsPlayed);
						_playForMeTask = null;
					}
					break;
				}
			}

			// Settings and messaging open only in the two idle modes; submitting needs
			// ReadyToMove.
			_hud.CanOpenSettings = ((Mode == GameMode.ReadyToMove) || (Mode == GameMode.OtherPlayersMove));
			_hud.CanOpenMessaging = ((Mode == GameMode.ReadyToMove) || (Mode == GameMode.OtherPlayersMove));
			_hud.CanSubmitTurn = (Mode == GameMode.ReadyToMove);
			// Recorded last, so a mode changed anywhere before the next Update makes ModeIsStable
			// false.
			_modeOnLastUpdate = _mode;
		}

		public override void HandleInput(GameTime gameTime, InputState input)
		{
			// During replays a tap doubles the animation speed, capped at 8: 1, 2, 4, 8. Any later
			// Mode assignment resets it to 1.
			if ((Mode == GameMode.PlayingOpponentMoves) || (Mode == GameMode.PlayingLocalSimulation))
			{
                if (input.Gestures.Any(g => g.GestureType == GestureType.Tap))
				{
					Animation.AnimationSpeed = Math.Min(Animation.AnimationSpeed + Animation.AnimationSpeed, 8);
				}
			}

			base.HandleInput(gameTime, input);
		}

		public override void Draw(GameTime gameTime)
		{
			ScreenManager.GraphicsDevice.Clear(Color.Black);
			base.Draw(gameTime);
		}

		/// <summary>
		/// The setter runs on every assignment, even to the same value: it re-enables horizontal
		/// map scrolling and resets animation speed to 1.
		/// </summary>
		private GameMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
				_map.IsHorizontalScrollEnabled = true;
				Animation.AnimationSpeed = 1.0f;
			}
		}

		/// <summary>
		/// False in the Update cycle in which the mode changed, so a touch cannot start a second
		/// flow on top of one just opened.
		/// </summary>
		private bool ModeIsStable()
		{
			return _mode == _modeOnLastUpdate;
        }

        /// <summary>
        /// Opens the game options panel from an idle mode and restores that mode when the panel
        /// closes.
        /// </summary>
        private void OnShowState(object sender, EventArgs ea)
		{
			if ((Mode == GameMode.ReadyToMove) || (Mode == GameMode.OtherPlayersMove))
			{
				var oldMode = Mode;
				Mode = GameMode.ShowingGameOptions;

				// (PlayerIndex + 1) % 2 is the opponent's index: 0 gives 1, 1 gives 0.
				var controlPanel = new GameOptionsControl(this, _turnBuilder, (_roundState.PlayerIndex + 1) % 2, _roundState.OpponentName, _roundState.OpponentWins, _roundState.OpponentLosses, _roundState.OpponentSecondsPlayed, _roundState.PlayerIndex == _turnBuilder.CurrentPlayer, _roundState.IsAiOpponent, false)
				{
					WidthInVixels = _map.WidthInVixels,
					HeightInVixels = _map.HeightInVixels
				};
				controlPanel.RedoTurn += OnRedoTurn;
				controlPanel.PlayForMe += OnPlayForMe;
				controlPanel.Resign += OnResign;
                controlPanel.BoostPower += OnBoostPower;
				controlPanel.Closed += (s, e) =>
				{
					Mode = oldMode;
				};
			}
		}

        /// <summary>
        /// Boosting power is a normal local action, so it is saved and animated like any move.
        /// </summary>
        private void OnBoostPower(object sender, EventArgs eventArgs)
        {
            var action = new BoostPowerAction();
            SimulateLocalAction(action);
        }

		/// <summary>
		/// PlayTurn acts only while Mode is ReadyToMove.
		/// </summary>
		private void OnResign(object sender, EventArgs eventArgs)
		{
			PlayTurn(true);
		}

		/// <summary>
		/// Starts the AI on the player's partly built turn; Update collects the result in
		/// PlayingForMe.
		/// </summary>
		private void OnPlayForMe(object sender, EventArgs eventArgs)
		{
			SoundManager.Instance.PlayEffect("Power");
            PerkAnimations.CreatePerkTitleAnimation(this, PurchasableInfo.GetInfo(Purchasable.PlayTurnForMe).Name.ToUpper(), false).Start();
            Mode = GameMode.PlayingForMe;
			// The game is cloned inside ComputeAiResults, so the live TurnBuilder is not touched
			// by the background thread.
			_playForMeTask = ComputeAiResults(_turnBuilder.Game);
			_autoPlay = true;
		}

		/// <summary>
		/// Discards the saved partial actions and reloads the round with no partial actions. If the
		/// round has previous actions, this also replays the opponent's last turn again.
		/// </summary>
		private void OnRedoTurn(object sender, EventArgs eventArgs)
        {
            PerkAnimations.CreatePerkTitleAnimation(this, "REDO TURN", false).Start();

            Task.Run(async () =>
                {
                    await PlatformDependencies.GameStore.DeletePartialActions(_roundState.GameId);
                });

			UpdateRoundState(_roundState, null);
            // The HUD counters are refreshed because the TurnBuilder was replaced.
            _hud.UpdateMoney();
            _hud.UpdatePower();
            _hud.UpdateCityPoints();
		}

		/// <summary>
		/// Opens messaging from an idle mode; on close it restores the mode, stores the read time
		/// and refreshes the unread count.
		/// </summary>
		private void OnShowMessaging(object sender, EventArgs ea)
		{
			if ((Mode == GameMode.ReadyToMove) || (Mode == GameMode.OtherPlayersMove))
			{
				var oldMode = Mode;
				Mode = GameMode.ShowingMessaging;

				var controlPanel = new MessagingPopup(this, _roundState.OpponentName, _roundState.PlayerIndex, _roundState.GameId, _roundState.Messages)
				{
					WidthInVixels = _map.WidthInVixels,
					HeightInVixels = _map.HeightInVixels
				};
				controlPanel.Closed += (s, e) =>
				{
					Mode = oldMode;
					PlatformDependencies.Settings.SetLastMessageReadTime(_roundState.GameId, DateTime.UtcNow);
                    PlatformDependencies.Settings.SaveChanges();
					_hud.UpdateUnreadMessageCount(true);
				};
			}
		}

        /// <summary>
        /// Opens the buy panel for a barracks; a purchase becomes a BuyAction at that barracks'
        /// position.
        /// </summary>
        private void OnBarracksClicked(MapPosition position)
        {
            if ((Mode == GameMode.ReadyToMove) && 
				(_modeOnLastUpdate == _mode) && ModeIsStable())
            {
                Mode = GameMode.BuyingUnit;
                var buyUnit = new BuyControl(this, _turnBuilder)
                {
                    WidthInVixels = _map.WidthInVixels,
                    HeightInVixels = _map.HeightInVixels
                };

                // Closing only restores the mode; the purchase path sets its own mode through
                // SimulateLocalAction.
                buyUnit.Closed += (s, e) =>
                {
                    Mode = GameMode.ReadyToMove;
                };

                buyUnit.UnitBought += (s, e) =>
                {
                    var action = new BuyAction
                    {
                        Position = position,
                        UnitType = e.UnitType
                    };

                    SimulateLocalAction(action);

                    Logger.Instance.LogEvent(InstrumentationConstants.BuyUnitAction, new KeyValuePair<string, string>(InstrumentationConstants.UnitTypeParameter, e.UnitType.ToString()));
                };
            }
        }

		/// <summary>
		/// Replays the player's saved partial actions; PlayingLocalSimulation blocks touch handlers
		/// and lets taps speed up the animations.
		/// </summary>
		private void SimulatePartialActions(List<GameAction> partialActions)
		{
			Mode = GameMode.PlayingLocalSimulation;
            SimulateNextPartialAction(partialActions, 0);
		}

        /// <summary>
        /// Chains through the list: each animation's Complete event applies that action and moves
        /// to the next index. Actions with no animation are applied and recursed into at once. Map
        /// controls are rebuilt before every step so they match the state the next animation starts
        /// from. At the end the player gets the turn, or it is submitted when _autoPlay is set.
        /// </summary>
        private void SimulateNextPartialAction(List<GameAction> partialActions, int index)
        {
            CreateMapControls();

            if (index == partialActions.Count)
            {
                Mode = GameMode.ReadyToMove;
                if (_autoPlay)
                {
                    _autoPlay = false;
                    OnPlayButtonPress(this, EventArgs.Empty);
                }
            }
            else
            {
                // The animation runs before the action is applied, so it sees the state before the
                // action.
                var action = partialActions[index];
                var simulation = GetSimulation(action);
                if (simulation != null)
                {
                    simulation.Complete += (sender, args) =>
                        {
                            _turnBuilder.PlayAction(action);
                            SimulateNextPartialAction(partialActions, index + 1);
                        };
                    simulation.Start();
                }
                else
                {
                    _turnBuilder.PlayAction(action);
                    SimulateNextPartialAction(partialActions, index + 1);
                }   
            }
        }

        /// <summary>
        /// Saves the played actions plus this one as the partial turn (keyed by move number) before
        /// playing it, then animates it and applies it on completion.
        /// </summary>
        private void SimulateLocalAction(GameAction action)
        {
            var actionsToSave = new List<GameAction>(_turnBuilder.Game.ActionsPlayed);
            actionsToSave.Add(action);
            Task.Run(async () =>
            {
                await PlatformDependencies.GameStore.SavePartialActions(_roundState.GameId, _roundState.CurrentState.MoveNumber, actionsToSave);
            });
            var simulation = GetSimulation(action);
            if (simulation != null)
            {
                Mode = GameMode.PlayingLocalSimulation;
                simulation.Complete += (sender, args) => 
                    {
                        PlayAction(action);
                    };
                simulation.Start();
            }
            else
            {
                PlayAction(action);
            }
        }

        /// <summary>
        /// Applies the action and rebuilds the map controls so touch handlers reflect the new unit
        /// positions.
        /// </summary>
        private void PlayAction(GameAction action)
        {
                Mode = GameMode.ReadyToMove;
                _turnBuilder.PlayAction(action);
                CreateMapControls();
        }

		/// <summary>
		/// Replays the opponent's last turn on a TurnBuilder cloned from PreviousState; the HUD
		/// shows this temporary builder until AdvanceToCurrentState replaces it.
		/// </summary>
		private void SimulateOpponentActions()
		{
			_playBackIndex = 0;
			Mode = GameMode.PlayingOpponentMoves;
			_turnBuilder = new TurnBuilder(_roundState.PreviousState.Clone());
			_hud.TurnBuilder = _turnBuilder;
			SimulateNextAction();
		}

        /// <summary>
        /// Works like SimulateNextPartialAction, but over PreviousActions and driven by
        /// _playBackIndex.
        /// </summary>
        private void SimulateNextAction()
        {
            CreateMapControls();

            // After the last action, the end-of-turn animation uses data computed from the
            // replayed game, then the screen moves to CurrentState and resumes any saved partial
            // actions.
            if (_playBackIndex == _roundState.PreviousActions.Count)
            {
                var animation = new EndOfTurnSimulation(_turnBuilder.Game.ComputeEndTurnData(), this, _map, _turnBuilder.CurrentPlayer, _roundState.PlayerIndex, _hud);
                animation.Complete += (sender, args) => AdvanceToCurrentState(_partialActions);
                animation.Start();
            }
            else
            {
                var action = _roundState.PreviousActions[_playBackIndex++];
                var simulation = GetSimulation(action);
                if (simulation != null)
                {
                    simulation.Complete += (sender, args) =>
                        {
                            _turnBuilder.PlayAction(action);
                            SimulateNextAction();
                        };
                    simulation.Start();
                }
                else
                {
                    _turnBuilder.PlayAction(action);
                    SimulateNextAction();
                }            
            }
        }

        /// <summary>
        /// Returns null for actions with no animation; every caller then applies the action
        /// directly.
        /// </summary>
        private IAnimation GetSimulation(GameAction action)
        {
            return SimulationFactory.GetSimulation(action, _map, _turnBuilder, _roundState.PlayerIndex, _hud);
        }

		/// <summary>
		/// Rebuilds all map children, then attaches click handlers to barracks that are valid buy
		/// targets and touch handlers to every unit control.
		/// </summary>
		private void CreateMapControls()
		{
			MapControlHelper.CreateMapControls(_map, _turnBuilder, _roundState.PlayerIndex, _roundState.CurrentState);

			var barracksControls = _map.Children.OfType<BarracksControl>();
			foreach (var barracksControl in barracksControls)
			{
				if (_turnBuilder.IsBuyTarget(barracksControl.Position))
				{
					// Copied into a local so each lambda captures its own barracks position.
					var clickPosition = barracksControl.Position;
					barracksControl.Clicked += (s, e) =>
					{
						OnBarracksClicked(clickPosition);
					};
				}
			}

			foreach (var child in _map.Children.OfType<UnitControl>())
			{
				var touchedChild = child;
				touchedChild.UnitTouched += (s, e) =>
				{
					OnUnitTouched(touchedChild.Unit);
				};
			}
		}

		/// <summary>
		/// A touch on one of the current player's movable units starts the move flow: pick a
		/// destination, then pick an action in an overlay, then play it through
		/// SimulateLocalAction. A touch on an enemy unit shows its reach instead. Both need
		/// ReadyToMove and a stable mode.
		/// </summary>
		private void OnUnitTouched(Unit unit)
		{
			if ((Mode == GameMode.ReadyToMove) &&
				(ModeIsStable() && (unit.Owner == _turnBuilder.CurrentPlayer) && _turnBuilder.CanMoveUnit(unit.Id)))
			{
				var control = MapControlHelper.FindUnitControl(_map, unit.Id);
				control.IsSelected = true;
				control.Opacity = 0.5f;

				Mode = GameMode.MovingUnit;

				// Possible moves are computed once, when the unit is selected.
				var possibleMoves = _turnBuilder.FindPossibleMoves(unit);
				var selectMoveDestinationControl = new SelectUnitMoveControl("MOVE UNIT", unit, _map, _turnBuilder.Game, possibleMoves);
				selectMoveDestinationControl.SubmitTitle = "NEXT";
				// The selection sprite uses the current player's skin.
				selectMoveDestinationControl.SelectionSprite = UnitUI.GetUI(unit.Type, UnitUIMode.Still, _turnBuilder.Game.PlayerStats[_turnBuilder.CurrentPlayer].Skin, true).Sprite;

				_hud.GetHideAnimation().Start();
				selectMoveDestinationControl.GetShowAnimation().Start();

				selectMoveDestinationControl.PositionSelected += (s, e) =>
				{
					selectMoveDestinationControl.GetHideAnimation().Start();

					if (e.Position.HasValue)
					{
						// Each move action is built with a fresh value from _rand.
						MoveUnitAction action = new MoveUnitAction(_rand.NextInt())
						{
							UnitId = unit.Id,
							Destination = e.Position.Value
						};

						Mode = GameMode.SelectingAction;
                        var actionOverlay = new MoveActionSelectionControl(_map, _turnBuilder, action, unit);
                        _hud.GetHideAnimation().Start();
                        actionOverlay.GetShowAnimation().Start();

                        actionOverlay.MoveComplete += (sender, args) =>
						{
							control.IsSelected = false;
							control.Opacity = 1f;
							// A null action means the overlay was cancelled, so the unit is
							// deselected and the player gets the turn back.
							var submitAction = args.Action;
							new SequentialAnimations(actionOverlay.GetHideAnimation(), _hud.GetShowAnimation()).Start();
							if (submitAction != null)
							{
								SimulateLocalAction(submitAction);
							}
							else
							{
								control.Opacity = 1f;
								Mode = GameMode.ReadyToMove;
							}
						};
					}
					else
					{
						control.IsSelected = false;
						_hud.GetShowAnimation().Start();
						control.Opacity = 1f;
						Mode = GameMode.ReadyToMove;
					}
				};
			}
			else if ((Mode == GameMode.ReadyToMove) &&
				(ModeIsStable()) && (unit.Owner == _turnBuilder.OtherPlayer))
			{
				ShowEnemyMovesAndAttacks(unit);
			}
		}

		/// <summary>
		/// Shows the enemy unit's moves and attacks in an overlay, hiding the HUD until it closes.
		/// </summary>
		private void ShowEnemyMovesAndAttacks(Unit unit)
		{
			Mode = GameMode.ShowingEnemyDetails;
			var control = MapControlHelper.FindUnitControl(_map, unit.Id);
			control.IsSelected = true;
			var enemySelectionControl = new EnemySelectionControl(_map, _turnBuilder, unit)
			{
				WidthInVixels = _map.WidthInVixels,
				HeightInVixels = _map.HeightInVixels
			};

			enemySelectionControl.Closed += (s, args) =>
			{
				control.IsSelected = false;

				enemySelectionControl.RemoveFromVisualTree();
				new SequentialAnimations(enemySelectionControl.GetHideAnimation(), _hud.GetShowAnimation()).Start();

				Mode = GameMode.ReadyToMove;
			};

			_hud.GetHideAnimation().Start();
			enemySelectionControl.GetShowAnimation().Start();
		}

		/// <summary>
		/// Builds the perk action for the map position the player picked.
		/// </summary>
		public delegate GameAction CreatePerkAction(MapPosition position);

		/// <summary>
		/// The perk comes from CurrentState's current player, not from the TurnBuilder's game.
		/// Instant perks go straight to SimulateLocalAction, while targeted perks open a position
		/// picker through HandlePerkOptions; perk values not listed here do nothing.
		/// </summary>
		private void OnActivePerk(object sender, EventArgs e)
		{
			if ((Mode == GameMode.ReadyToMove) && (_modeOnLastUpdate == _mode) && ModeIsStable())
			{
				ActivePerk activePerk = _roundState.CurrentState.PlayerStats[_roundState.CurrentState.CurrentPlayer].ActivePerk;

				switch (activePerk)
				{
					case ActivePerk.Heal:
						{
							SimulateLocalAction(new HealPerkAction());
							break;
						}
					case ActivePerk.Charge:
						{
							SimulateLocalAction(new ChargePerkAction());
							break;
						}
					case ActivePerk.DoubleDamage:
						{
							SimulateLocalAction(new WeaponsFreePerkAction());
							break;
						}
					case ActivePerk.Magnet:
						{
							SimulateLocalAction(new MagnetPerkAction());
							break;
						}
					case ActivePerk.Hover:
						{
							HandlePerkOptions(
								"HOVER",
								p =>
								{
									var action = new HoverPerkAction();
									// Hover targets are positions of units, so the unit there
									// provides the id.
									action.UnitId = _turnBuilder.GetUnitByPosition(p).Id;
									return action;
								},
								_turnBuilder.GetHoverTargets(),
								null);
							break;
						}
					case ActivePerk.DeepStrike:
						{
							HandlePerkOptions(
								"DEEP STRIKE",
								p =>
								{
									var action = new DeepStrikePerkAction();
									action.Position = p;
									return action;
								},
								_turnBuilder.GetDeepStrikePositions(),
								null);
							break;
						}
					case ActivePerk.AirStrike:
						{
                            // Air strike may target any map position; every position from
                            // Positions() is added to the set.
                            var allPositions = _turnBuilder.Game.Map.GetPositionSet();
                            foreach (var p in _turnBuilder.Game.Map.Positions())
                            {
                                allPositions.Add(p);
                            }

                            HandlePerkOptions(
								"AIRSTRIKE",
								p =>
								{
									var action = new AirStrikePerkAction();
									action.Target = p;
									return action;
								},
								allPositions,
                                UnitInfo.AirStrikePattern);
							break;
						}
				}
			}
		}

		/// <summary>
		/// Shows a position picker limited to possibleLocations. On selection it restores
		/// ReadyToMove and then plays the built action; a null position means the player cancelled.
		/// </summary>
		private void HandlePerkOptions(string perkName, CreatePerkAction createPerkAction, MapPositionSet possibleLocations, string[] aoePattern)
		{
			Mode = GameMode.SelectingActivePerkDetails;
			var selectPositionControl = new SelectMapPositionControl(perkName, _map, _turnBuilder.Game, possibleLocations, aoePattern)
			{
				WidthInVixels = _map.WidthInVixels,
				HeightInVixels = _map.HeightInVixels
			};

			selectPositionControl.PositionSelected += (s, args) =>
			{
				selectPositionControl.RemoveFromVisualTree();
				new SequentialAnimations(selectPositionControl.GetHideAnimation(), _hud.GetShowAnimation()).Start();

				Mode = GameMode.ReadyToMove;

				if (args.Position != null)
				{
					SimulateLocalAction(createPerkAction(args.Position.Value));
				}
			};

			_hud.GetHideAnimation().Start();
			selectPositionControl.GetShowAnimation().Start();
		}

		/// <summary>
		/// Asks for confirmation when units can still move, or when the player has no units, owns a
		/// barracks and can afford a Scout; otherwise submits at once.
		/// </summary>
		private void OnPlayButtonPress(object sender, EventArgs e)
		{
			if ((Mode == GameMode.ReadyToMove))
			{
				if (_turnBuilder.GetUnitsThatCanMove().Count > 0)
				{
					var popup = new DialogPopup(this, "PLAY TURN", "You still have units that can move. Are you sure you want to submit your turn?", "PLAY", true);
					popup.Closed += (sx, ex) =>
					{
						popup.RemoveFromVisualTree();
					};
					popup.ActionPressed += (sx, ex) =>
					{
						PlayTurn(false);
					};
				}
				else if (_turnBuilder.Game.Units.Count(x => x.Owner == _roundState.PlayerIndex) == 0 &&
						 _turnBuilder.GetOwnedBarracks(_roundState.PlayerIndex).Count > 0 &&
						 _turnBuilder.CanBuyUnitOfType(UnitType.Scout))
				{
					var popup = new DialogPopup(this, "PLAY TURN", "You haven't created any units. Are you sure you want to submit your turn?", "PLAY", true);
					popup.ActionPressed += (sx, ex) =>
					{
						PlayTurn(false);
					};
				}
				else
				{
					PlayTurn(false);
				}
			}
		}

		/// <summary>
		/// Ends the opponent's turn as a resignation and sends an empty action list; Update
		/// finishes it in SubmittingMove.
		/// </summary>
		private void ForceResign()
		{
			_turnBuilder.AdvanceToNextTurn(true);
            _playMoveTask = Task.Run(async () =>
                {
                    await NetworkOperations.PlayMove(PlatformDependencies.Settings.UserId.Value, _roundState.GameId, new List<GameAction>(), _turnBuilder.Game);
                    GameManager.Instance.UpdateGame(_roundState);
                    GameManager.Instance.RefreshGameList();
                });
			Mode = GameMode.SubmittingMove;
		}

		/// <summary>
		/// Submits the turn after its end-of-turn animation. Human games need a network connection.
		/// In the animation's Complete handler the played actions are copied, the turn is advanced,
		/// and the result is either saved locally or sent to the server; Update then finishes the
		/// submission.
		/// </summary>
		private void PlayTurn(bool resign)
		{
			if (Mode == GameMode.ReadyToMove)
			{
				EngagementManager.Instance.RecordActivity(!_roundState.IsAiOpponent);

				if (!_roundState.IsAiOpponent && !PlatformDependencies.Networking.IsOnline)
				{
                    new DialogPopup(this, "GO ONLINE", "Connect to a network to play your turn.");
					return;
				}

				SoundManager.Instance.PlayEffect("Play");
				Mode = GameMode.PlayingLocalSimulation;

                var animation = new EndOfTurnSimulation(_turnBuilder.Game.ComputeEndTurnData(), this, _map, _turnBuilder.CurrentPlayer, _roundState.PlayerIndex, _hud);
                animation.Complete += (s, args) =>
                {
					// Copied before AdvanceToNextTurn, the same order Update uses for AI turns.
					var actions = new List<GameAction>(_turnBuilder.Game.ActionsPlayed);
                    _turnBuilder.AdvanceToNextTurn(resign);
					_hud.AnimateToMode(true);

					// Stored locally for AI games, and for a resignation when no opponent name is
					// set yet.
					if (_roundState.IsAiOpponent || (resign && (_roundState.OpponentName == null)))
					{
						_playMoveTask = PlatformDependencies.GameStore.SaveGame(_roundState.GameId, new RoundState
						{
							CurrentState = _turnBuilder.Game,
							PreviousState = _roundState.CurrentState,
							PreviousActions = actions,
							GameId = _roundState.GameId,
							OpponentName = _roundState.OpponentName,
							IsAiOpponent = true,
							AiSkillLevel = _roundState.AiSkillLevel,
							PlayerIndex = _roundState.PlayerIndex,
                            LastPlayed = DateTime.UtcNow,
							RuleSetVerion = _roundState.RuleSetVerion,
                            OpponentWins = _roundState.OpponentWins,
                            OpponentLosses = _roundState.OpponentLosses,
                            OpponentSecondsPlayed = _roundState.OpponentSecondsPlayed
						});
						Mode = GameMode.SubmittingMove;
					}
					else if (PlatformDependencies.Settings.UserId != null)
					{
                        _playMoveTask = Task.Run(async () =>
                        {
                            await NetworkOperations.PlayMove(PlatformDependencies.Settings.UserId.Value, _roundState.GameId, actions, _turnBuilder.Game);

                            GameManager.Instance.UpdateGame(_roundState);
                            GameManager.Instance.RefreshGameList();
                        });
						Mode = GameMode.SubmittingMove;

						// Prompts follow only a normal move. With no opponent name the message
						// concerns matching; otherwise it offers turn notifications. Update holds
						// the submission result until the prompt closes.
						if (!resign)
						{
							if (_roundState.OpponentName == null)
							{
								if (!PlatformDependencies.Settings.NotificationsAreEnabled && PlatformDependencies.Settings.ShouldPromptForNotifications && PlatformDependencies.NotificationsAreSupported)
								{
									_notificationsPrompt = new DialogPopup(this, "MATCHING...", "When we find an ideal match, we'll send you a notification. Would you like to receive notifications?", "Enable", false);
									_notificationsPrompt.ActionPressed += (x, y) => 
									{
										PlatformDependencies.Settings.NotificationsAreEnabled = true;
                                        PlatformDependencies.Settings.SaveChanges();
                                    };
									_notificationsPrompt.Closed += (q, r) => 
									{
										PlatformDependencies.Settings.ShouldPromptForNotifications = false;
                                        PlatformDependencies.Settings.SaveChanges();
                                        _notificationsPrompt = null;
									};
								}
								else if (PlatformDependencies.Settings.NotificationsAreEnabled)
								{
									_notificationsPrompt = new DialogPopup(this, "MATCHING...", "When we find an ideal match, we'll send you a notification.");
									_notificationsPrompt.Closed += (t, d) => _notificationsPrompt = null;
								}
								else if (!PlatformDependencies.Settings.NotificationsAreEnabled)
								{
									_notificationsPrompt = new DialogPopup(this, "MATCHING...", "We're looking for an ideal match, check back soon!");
									_notificationsPrompt.Closed += (t, d) => _notificationsPrompt = null;
								}
							}
							else if (!PlatformDependencies.Settings.NotificationsAreEnabled && PlatformDependencies.Settings.ShouldPromptForNotifications)
							{
								_notificationsPrompt = new DialogPopup(this, "NOTIFICATIONS", "When it's your turn, would you like to receive notifications?", "Enable", false);
								_notificationsPrompt.ActionPressed += (x, y) => 
								{
									PlatformDependencies.Settings.NotificationsAreEnabled = true; 
									PlatformDependencies.Settings.SaveChanges();
								};
								_notificationsPrompt.Closed += (q, r) => 
								{
									PlatformDependencies.Settings.ShouldPromptForNotifications = false; 
									PlatformDependencies.Settings.SaveChanges();
									_notificationsPrompt = null;
								};
							}
						}
					}

					// Rebuilt for the state after the turn advanced.
					CreateMapControls();
                };

                animation.Start();
			}
		}

		/// <summary>
		/// Runs the AI engine on the thread pool over a clone of gameData. The side to play comes
		/// from MoveNumber % 2: move 3 gives player 1, move 4 gives player 0. Exceptions are logged
		/// and returned as null, which Update treats as failure.
		/// </summary>
		public Task<GameData> ComputeAiResults(GameData gameData)
		{
			return Task.Run(() =>
				{
					try
					{
						var engine = AiEngineFactory.GetAiEngine(gameData.Clone(), gameData.MoveNumber % 2, _roundState.AiSkillLevel);
						var gameState = engine.ComputeTurn();
						return gameState;
					}
					catch (Exception e)
					{
						Logger.Instance.LogUnexpectedException("ComputeAiResults", e);
						return null;
					}
				});
		}

        /// <summary>
        /// Chooses how to enter the round. Saved partial actions skip the opponent replay unless
        /// the list is a lone JoinGameAction. Otherwise a round with previous actions replays the
        /// opponent first, and the rest go straight to the current state. For example,
        /// [JoinGameAction] with three opponent actions replays those three.
        /// </summary>
        private void UpdateRoundState(RoundState roundState, List<GameAction> partialActions)
		{
            _roundState = roundState;
            if ((partialActions != null) && (partialActions.Count > 0) && ((partialActions.Count > 1) || !(partialActions[0] is JoinGameAction)))
            {
                AdvanceToCurrentState(partialActions);
            }
			else if ((_roundState.PreviousState != null) && (_roundState.PreviousActions != null) && (_roundState.PreviousActions.Count > 0))
			{
				SimulateOpponentActions();
			}
			else
			{
				AdvanceToCurrentState(partialActions);
			}
		}

		/// <summary>
		/// Rebuilds the TurnBuilder from CurrentState and sets the mode from whose turn it is. It
		/// then either shows the game-over popup, starts the AI, replays partial actions on the
		/// player's turn, or offers a forced resignation.
		/// </summary>
		private void AdvanceToCurrentState(List<GameAction> partialActions)
		{
            _partialActions = null;
			_turnBuilder = new TurnBuilder(_roundState.CurrentState.Clone());
			_hud.TurnBuilder = _turnBuilder;
            CreateMapControls();

			if (_turnBuilder.Game.Status != GameStatus.InProgress)
			{
				Mode = GameMode.GameOver;
			}
			else
			{
                Mode = (_turnBuilder.Game.CurrentPlayer != _roundState.PlayerIndex) ?
                    (_roundState.IsAiOpponent ? GameMode.AiPlaying : GameMode.OtherPlayersMove) : GameMode.ReadyToMove;
				// The HUD switches to its waiting look whenever it is not the player's turn.
				_hud.AnimateToMode(Mode != GameMode.ReadyToMove);

                if ((Mode == GameMode.ReadyToMove) && (partialActions != null) && (partialActions.Count > 0))
				{		
					SimulatePartialActions(partialActions);
				}
			}

			if (Mode == GameMode.GameOver)
			{
				ShowGameOverPopup(_roundState.IsAiOpponent);
			}
			else if (Mode == GameMode.AiPlaying)
			{
				_aiMoveTask = ComputeAiResults(_turnBuilder.Game);
			}
			else if (PlatformDependencies.Networking.IsOnline && (_turnBuilder.Game.CurrentPlayer != _roundState.PlayerIndex))
			{
				// Offered only online, on the opponent's turn and more than 5 days after
				// LastPlayed; 6 days qualifies, 4 does not.
				if (DateTime.UtcNow.Subtract(_roundState.LastPlayed).TotalDays > 5)
				{
					var forceResign = new DialogPopup(this, "FORCE RESIGN?", "Your opponent has not played yet. Would you like to force them to resign?", "FORCE RESIGN", true);
					forceResign.Closed += (o, eventArgs) => forceResign.RemoveFromVisualTree();
					forceResign.ActionPressed += (sender, e) => ForceResign();
				}
			}
		}

		/// <summary>
		/// Builds the end-of-game panel; all follow-up work runs when it is closed.
		/// </summary>
		private void ShowGameOverPopup(bool reportStats)
		{
			var gameOverControl = new EndOfGameControl(this, _turnBuilder, _roundState.OpponentName ?? UIConstants.UnknownUserName, !_roundState.IsAiOpponent, _roundState.PlayerIndex)
			{
				WidthInVixels = _map.WidthInVixels,
				HeightInVixels = _map.HeightInVixels
			};

			gameOverControl.Closed += (s, e) =>
			{
				gameOverControl.RemoveFromVisualTree();

				// Earnings are always recorded; win/loss stats only for games past move 5.
				RecordEarnings();

				if (_turnBuilder.Game.MoveNumber > 5)
				{
					StatsManager.Instance.RecordGameResult(_turnBuilder.IsWinner(_roundState.PlayerIndex));
				}

                // Cleanup runs in the background: AI games are deleted locally, human games are
                // cleared on the server and deleted locally when no opponent name was ever set.
                // Analytics go out last.
                Task.Run(async () =>
                {
                    if (_roundState.IsAiOpponent)
                    {
                        await PlatformDependencies.GameStore.DeleteGame(_roundState.GameId);
                    }
                    else
                    {
                        if (PlatformDependencies.Settings.UserId != null)
                        {
                            try
                            {
                                await NetworkOperations.ClearGame(PlatformDependencies.Settings.UserId.Value, _roundState.GameId);

                                if (_roundState.OpponentName == null)
                                {
                                    // Delete game if match cancelled
                                    await PlatformDependencies.GameStore.DeleteGame(_roundState.GameId);
                                }
                            }
                            catch {}  

                            GameManager.Instance.GameCompleted(_roundState.GameId);
                            GameManager.Instance.RefreshGameList();
                        }
                    }

                    ReportGameStats();
                });

				var rating = gameOverControl.Rating;
				// A rating of 0 is not reported.
				if (rating != 0)
				{
					ReportRating(rating);
				}

				// Leaves this screen first, so a rematch screen is added only if the last
				// remaining screen is a GamesScreen.
				HandleBack(false);

				// A rematch is offered only after losing to a human whose public id is known.
				if (!_roundState.IsAiOpponent && !_turnBuilder.IsWinner(_roundState.PlayerIndex) && (_roundState.OpponentPublicId != Guid.Empty))
				{
					var screen = ScreenManager.Instance.GetScreens().Last() as GamesScreen;
					if (screen != null)
					{
						var newGameScreen = new NewGameScreen(screen.BackgroundScreen);
						newGameScreen.SetOpponent(new Contact
						{
							Name = _roundState.OpponentName,
							PublicId = _roundState.OpponentPublicId
						});

						screen.BackgroundScreen.AddScreen(newGameScreen);
					}
				}
			};
		}

        /// <summary>
        /// Sums XP and coins over the player's earned objectives, then applies perks. DoubleDown
        /// doubles both on a win and zeroes both on a loss; XpBoost scales XP only, cut to an int.
        /// For example, 60 XP with DoubleDown and a win gives 120, and a factor of 1.5 would make
        /// it 180.
        /// </summary>
        private void RecordEarnings()
        {
            int xp = 0;
            int coins = 0;

            var objectives = _roundState.CurrentState.PlayerStats[_roundState.PlayerIndex].ObjectivesEarned;
            if (objectives != null)
            {
                foreach (var objective in objectives)
                {
                    xp += GameObjectiveInfo.GetXpForObjective(objective, !_roundState.IsAiOpponent);
                    coins += GameObjectiveInfo.GetCoinsForObjective(objective, !_roundState.IsAiOpponent);
                }
            }

            if (_roundState.CurrentState.PlayerStats[_roundState.PlayerIndex].PassivePerk == PassivePerk.DoubleDown)
            {
                if (_turnBuilder.IsWinner(_roundState.PlayerIndex))
                {
                    xp *= 2;
                    coins *= 2;
                }
                else
                {
                    xp = 0;
                    coins = 0;
                }
            }

            if (EarnableManager.Instance.HasDurable(DurablePurchase.XpBoost))
            {
                xp = (int)(xp * GameConfig.Instance.XpBoostFactor);
            }

            EarnableManager.Instance.RecordTransaction(_roundState.GameId, "Game", xp, coins, new DurablePurchase[0]);
        }

		private void ReportGameStats()
		{
			// Player 0 counts as winner only if IsWinner(0); in every other case player 1 is
			// logged as winner, and 1 - winnerIndex is the loser.
			int winnerIndex = _turnBuilder.IsWinner(0) ? 0 : 1;

			Logger.Instance.LogEvent(
				InstrumentationConstants.CompleteGameAction,
				new KeyValuePair<string, string>(InstrumentationConstants.ActivePerkParameter + InstrumentationConstants.WinnerSuffix, _roundState.CurrentState.PlayerStats[winnerIndex].ActivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.PassivePerkParameter + InstrumentationConstants.WinnerSuffix, _roundState.CurrentState.PlayerStats[winnerIndex].PassivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.HeroParameter + InstrumentationConstants.WinnerSuffix, _roundState.CurrentState.PlayerStats[winnerIndex].HeroUnit.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.ActivePerkParameter + InstrumentationConstants.LoserSuffix, _roundState.CurrentState.PlayerStats[1 - winnerIndex].ActivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.PassivePerkParameter + InstrumentationConstants.LoserSuffix, _roundState.CurrentState.PlayerStats[1 - winnerIndex].PassivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.HeroParameter + InstrumentationConstants.LoserSuffix, _roundState.CurrentState.PlayerStats[1 - winnerIndex].HeroUnit.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.OpponentTypeParameter, _roundState.IsAiOpponent ? (InstrumentationConstants.AiType + _roundState.AiSkillLevel) : InstrumentationConstants.HumanType),
				new KeyValuePair<string, string>(InstrumentationConstants.WinnerTypeParameter, (!_roundState.IsAiOpponent || winnerIndex == _roundState.PlayerIndex) ? InstrumentationConstants.HumanType : (InstrumentationConstants.AiType + _roundState.AiSkillLevel)),
				new KeyValuePair<string, string>(InstrumentationConstants.MoveCountParameter, _roundState.CurrentState.MoveNumber.ToString(CultureInfo.InvariantCulture)),
				new KeyValuePair<string, string>(InstrumentationConstants.MapParameter, _roundState.CurrentState.Map.CanonicalName)
			);
		}

		/// <summary>
		/// Logs the player's rating with both sides' perks and heroes from the player's point of
		/// view.
		/// </summary>
		private void ReportRating(int rating)
		{
            int winnerIndex = _turnBuilder.IsWinner(0) ? 0 : 1;

			Logger.Instance.LogEvent(
				InstrumentationConstants.RateGameAction,
				new KeyValuePair<string, string>(InstrumentationConstants.RatingParameter, rating.ToString(CultureInfo.InvariantCulture)),
				new KeyValuePair<string, string>(InstrumentationConstants.OpponentTypeParameter, _roundState.IsAiOpponent ? (InstrumentationConstants.AiType + _roundState.AiSkillLevel) : InstrumentationConstants.HumanType),
				new KeyValuePair<string, string>(InstrumentationConstants.ActivePerkParameter + InstrumentationConstants.PlayerSuffix, _roundState.CurrentState.PlayerStats[_roundState.PlayerIndex].ActivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.PassivePerkParameter + InstrumentationConstants.PlayerSuffix, _roundState.CurrentState.PlayerStats[_roundState.PlayerIndex].PassivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.HeroParameter + InstrumentationConstants.PlayerSuffix, _roundState.CurrentState.PlayerStats[_roundState.PlayerIndex].HeroUnit.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.ActivePerkParameter + InstrumentationConstants.OpponentSuffix, _roundState.CurrentState.PlayerStats[1 - _roundState.PlayerIndex].ActivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.PassivePerkParameter + InstrumentationConstants.OpponentSuffix, _roundState.CurrentState.PlayerStats[1 - _roundState.PlayerIndex].PassivePerk.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.HeroParameter + InstrumentationConstants.OpponentSuffix, _roundState.CurrentState.PlayerStats[1 - _roundState.PlayerIndex].HeroUnit.ToString()),
				new KeyValuePair<string, string>(InstrumentationConstants.GameResultParameter, (winnerIndex != _roundState.PlayerIndex) ? InstrumentationConstants.LostValue : InstrumentationConstants.WonValue),
				new KeyValuePair<string, string>(InstrumentationConstants.MapParameter, _roundState.CurrentState.Map.CanonicalName)
			);
		}

		/// <summary>
		/// Back closes an open popover first, then cancels an active selection overlay, and only
		/// then falls back to the base behaviour.
		/// </summary>
		public override bool HandleBack(bool force)
		{
			var popover = Controls.OfType<PopoverControl>().FirstOrDefault();
			if (popover != null)
			{
				popover.Close();
				return true;
			}

			var selectControl = Controls.OfType<SelectActionControlBase>().FirstOrDefault();
			if (selectControl != null)
			{
				selectControl.HandleCancel();
				return true;
			}

			return base.HandleBack(force);
		}
	}
}

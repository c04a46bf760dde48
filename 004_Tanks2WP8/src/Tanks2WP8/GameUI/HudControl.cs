using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using Tanks2Engine.Config;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Menus;
using Tanks2WP8.Perks;
using Tanks2WP8.Platform;

namespace Tanks2WP8.GameUI
{
    /// <summary>
    /// The in-match dashboard over the map. The top bar holds BACK, the score (city points and
    /// money; tapping it opens the scoreboard) and MENU. The bottom bar holds CHAT, the action pane
    /// (hero, active perk button, passive perk) and SUBMIT TURN. Counters show the local player's
    /// state in TurnBuilder. The bars slide away while a selection overlay is shown.
    /// </summary>
    public class HudControl : Control
    {
        public event EventHandler Play;
        public event EventHandler Back;
        public event EventHandler ShowState;
        public event EventHandler ActivePerk;
        public event EventHandler ShowMessaging;

        private const float Margin = 90;

        private readonly string _opponentName;
        private readonly bool _isOnlineGame;
        private readonly bool _isAiOpponent;
        private readonly int _playerIndex;
        private readonly Guid _gameId;
        private readonly List<NetworkTypes.GameMessage> _messages;

        private readonly Control _topContainer;
        private readonly Control _bottomContainer;
        private readonly StyledButton _backButton;
        private readonly StyledButton _settingsButton;
        private readonly StyledButton _messagingButton;
        private readonly StyledButton _playButton;
        private readonly Control _scoreboardButton;
        private readonly SpriteControl _moneyIcon;
        private readonly TextBlock _cityPoints;
        private readonly TextBlock _money;
        private ActivePerkControl _activePerk;
        private SpriteControl _hero;
        private SpriteControl _passivePerk;
        private TurnBuilder _turnBuilder;
        private int _unreadMessageCount;
        private int _shownMoney;
        private int _shownPower;

        public HudControl(ControlBasedScreen screen, string opponentName, bool isOnlineGame, bool isAiOpponent, int playerIndex, Guid gameId, List<NetworkTypes.GameMessage> messages)
            : base(screen, null)
        {
            _opponentName = opponentName;
            _isOnlineGame = isOnlineGame;
            _isAiOpponent = isAiOpponent;
            _playerIndex = playerIndex;
            _gameId = gameId;
            _messages = messages;

            var size = ResolutionProvider.SizeInVixels;
            var sheet = SpriteSheet.GetSheet("HUD");

            // Top bar. Its border is wider than the screen so the end caps sit off screen, as on
            // the loading screen.
            _topContainer = new Control(screen, this) { WidthInVixels = size.X };
            var topBar = new ThreeGrid(screen, _topContainer, sheet, "Attack_Top", false)
            {
                WidthInVixels = size.X + 200,
                RelativePositionInVixels = new Vector2(-100, -2)
            };
            _topContainer.HeightInVixels = topBar.HeightInVixels;

            _backButton = new StyledButton(screen, _topContainer, "BACK", false);
            _backButton.RelativePositionInVixels = new Vector2(Margin, topBar.HeightInVixels / 2 - _backButton.HeightInVixels / 2 - 8);
            _backButton.Clicked += (s, e) => Raise(Back);

            _settingsButton = new StyledButton(screen, _topContainer, "MENU", false) { IsEnabled = false };
            _settingsButton.RelativePositionInVixels = new Vector2(size.X - Margin - _settingsButton.WidthInVixels, _backButton.RelativePositionInVixels.Y);
            _settingsButton.Clicked += (s, e) => Raise(ShowState);

            // The score sits where the score animations fly to: the city icon at (W/2 - 96, 6)
            // and the money icon at (W/2 + 142, 35).
            _scoreboardButton = new Control(screen, _topContainer)
            {
                RelativePositionInVixels = new Vector2(size.X / 2 - 150, 0),
                WidthInVixels = 450,
                HeightInVixels = topBar.HeightInVixels,
                IsButton = true
            };
            _scoreboardButton.Clicked += (s, e) => new ScoreboardControl(Screen, _turnBuilder, _playerIndex, _opponentName, _turnBuilder.CurrentPlayer == _playerIndex, _isAiOpponent);
            var cityIcon = new SpriteControl(screen, _scoreboardButton, sheet.GetSprite("HUD_City_Blue")) { RelativePositionInVixels = new Vector2(54, 6) };
            _cityPoints = new TextBlock(screen, _scoreboardButton, " ", FontSize.Medium, UIConstants.TextColor);
            _cityPoints.RelativePositionInVixels = new Vector2(64 + cityIcon.WidthInVixels, 6 + cityIcon.HeightInVixels / 2 - _cityPoints.HeightInVixels / 2);
            _moneyIcon = new SpriteControl(screen, _scoreboardButton, sheet.GetSprite("HUD_Money")) { RelativePositionInVixels = new Vector2(292, 35), Scale = 0.7f };
            _money = new TextBlock(screen, _scoreboardButton, " ", FontSize.Medium, UIConstants.TextColor);
            _money.RelativePositionInVixels = new Vector2(302 + _moneyIcon.WidthInVixels, 35 + _moneyIcon.HeightInVixels / 2 - _money.HeightInVixels / 2);

            // Bottom bar, with the action pane centred on it. The pane's height puts the centre
            // the power orbs fly to (12 below the middle) on the perk button, which sits 34 down;
            // the pane may rise above the bar, and the container takes in both so taps reach it.
            var paneHeight = ResolutionProvider.PixelToVixel(sheet.GetSprite("HUD_BottomDashboard_Button").HeightInPixels) + 44;
            _bottomContainer = new Control(screen, this) { WidthInVixels = size.X };
            var bottomBar = new ThreeGrid(screen, _bottomContainer, sheet, "Attack_Bottom", false) { WidthInVixels = size.X + 200 };
            _bottomContainer.HeightInVixels = Math.Max(bottomBar.HeightInVixels, paneHeight);
            _bottomContainer.RelativePositionInVixels = new Vector2(0, size.Y - _bottomContainer.HeightInVixels);
            // Buttons sit 39 vixels down the bar, as on the selection overlays.
            var barTop = _bottomContainer.HeightInVixels - bottomBar.HeightInVixels;
            bottomBar.RelativePositionInVixels = new Vector2(-100, barTop);

            _messagingButton = new StyledButton(screen, _bottomContainer, "CHAT", false) { IsEnabled = false };
            _messagingButton.RelativePositionInVixels = new Vector2(Margin, barTop + 39);
            _messagingButton.Clicked += (s, e) => Raise(ShowMessaging);

            _playButton = new StyledButton(screen, _bottomContainer, "SUBMIT TURN", true) { IsEnabled = false };
            _playButton.RelativePositionInVixels = new Vector2(size.X - Margin - _playButton.WidthInVixels, barTop + 39);
            _playButton.Clicked += (s, e) =>
            {
                if (!TutorialDisableSubmitTurn)
                {
                    Raise(Play);
                }
            };

            ActionPane = new Control(screen, _bottomContainer) { WidthInVixels = 600, HeightInVixels = paneHeight };
            ActionPane.RelativePositionInVixels = new Vector2((size.X - ActionPane.WidthInVixels) / 2, _bottomContainer.HeightInVixels - paneHeight);

            UpdateUnreadMessageCount(false);
        }

        #region Properties
        public Control PlayButton { get { return _playButton; } }

        public Control SettingsButton { get { return _settingsButton; } }

        public Control ActionPane { get; private set; }

        public TurnBuilder TurnBuilder
        {
            get { return _turnBuilder; }
            set
            {
                _turnBuilder = value;
                if (_activePerk == null && _hero == null && _passivePerk == null)
                {
                    CreateActionPane(value.Game.PlayerStats[_playerIndex]);
                }

                UpdateMoney();
                UpdatePower();
                UpdateCityPoints();
            }
        }

        public bool CanOpenSettings
        {
            get { return _settingsButton.IsEnabled; }
            set { SetEnabled(_settingsButton, value); }
        }

        /// <summary>
        /// There is no chat with the computer.
        /// </summary>
        public bool CanOpenMessaging
        {
            get { return _messagingButton.IsEnabled; }
            set { SetEnabled(_messagingButton, value && !_isAiOpponent); }
        }

        public bool CanSubmitTurn
        {
            get { return _playButton.IsEnabled; }
            set { SetEnabled(_playButton, value); }
        }

        /// <summary>
        /// The tutorial keeps SUBMIT TURN looking enabled while a tap on it does nothing.
        /// </summary>
        public bool TutorialDisableSubmitTurn { get; set; }
        #endregion

        #region Counters
        public void UpdateMoney()
        {
            _shownMoney = _turnBuilder.Game.PlayerStats[_playerIndex].Money;
            _money.Text = _shownMoney.ToUIString();
        }

        public void UpdatePower()
        {
            _shownPower = _turnBuilder.Game.PlayerStats[_playerIndex].Power;
            if (_activePerk != null)
            {
                _activePerk.UpdatePower(_shownPower);
            }
        }

        /// <summary>
        /// Spending (a purchase, a perk) shows at once. Earnings show when their coin or orb
        /// animation reaches the counter, which then calls UpdateMoney or UpdatePower.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (_turnBuilder != null)
            {
                if (_turnBuilder.Game.PlayerStats[_playerIndex].Money < _shownMoney)
                {
                    UpdateMoney();
                }
                if (_turnBuilder.Game.PlayerStats[_playerIndex].Power < _shownPower)
                {
                    UpdatePower();
                }
            }

            base.Update(gameTime);
        }

        public void UpdateCityPoints()
        {
            _cityPoints.Text = _turnBuilder.Game.PlayerStats[_playerIndex].CityPoints.ToUIString() + "/" + GameConfig.Instance.CityPointsToWin.ToUIString();
        }

        /// <summary>
        /// Counts the opponent's messages newer than the last time the chat was read; only a
        /// stored game has a read time.
        /// </summary>
        public void UpdateUnreadMessageCount(bool animate)
        {
            var count = 0;
            if (_isOnlineGame && _messages != null)
            {
                var lastRead = PlatformDependencies.Settings.GetLastMessageReadTime(_gameId);
                count = _messages.Count(m => m.PlayerIndex != _playerIndex && m.Timestamp > lastRead);
            }

            _messagingButton.Text = count > 0 ? "CHAT " + count.ToUIString() : "CHAT";
            if (animate && count != _unreadMessageCount)
            {
                new ControlPositionAnimation(_messagingButton, TimeSpan.FromSeconds(0.2), new Vector2(0, 20), Vector2.Zero).Start();
            }
            _unreadMessageCount = count;
        }
        #endregion

        #region Animations
        /// <summary>
        /// Switches between the player's turn and waiting for the other side: the button reads
        /// WAITING and slides back in, and the active perk can't be used.
        /// </summary>
        public void AnimateToMode(bool waiting)
        {
            _playButton.Text = waiting ? "WAITING" : "SUBMIT TURN";
            _playButton.RelativePositionInVixels = new Vector2(ResolutionProvider.SizeInVixels.X - Margin - _playButton.WidthInVixels, _playButton.RelativePositionInVixels.Y);
            new ControlPositionAnimation(_playButton, TimeSpan.FromSeconds(0.3), new Vector2(0, _bottomContainer.HeightInVixels), Vector2.Zero).Start();
            if (_activePerk != null)
            {
                _activePerk.IsUsable = !waiting;
            }
        }

        public IAnimation GetHideAnimation()
        {
            return new AnimationGroup(
                new ControlPositionAnimation(_topContainer, TimeSpan.FromSeconds(0.2), _topContainer.ScrollOffsetInVixels, new Vector2(0, -_topContainer.HeightInVixels)),
                new ControlPositionAnimation(_bottomContainer, TimeSpan.FromSeconds(0.2), _bottomContainer.ScrollOffsetInVixels, new Vector2(0, _bottomContainer.HeightInVixels)));
        }

        public IAnimation GetShowAnimation()
        {
            return new AnimationGroup(
                new ControlPositionAnimation(_topContainer, TimeSpan.FromSeconds(0.2), _topContainer.ScrollOffsetInVixels, Vector2.Zero),
                new ControlPositionAnimation(_bottomContainer, TimeSpan.FromSeconds(0.2), _bottomContainer.ScrollOffsetInVixels, Vector2.Zero) { Delay = TimeSpan.FromSeconds(0.1) });
        }
        #endregion

        #region Tutorial tooltips
        public void ShowCornerTooltips()
        {
            SetTooltip(_backButton, "BACK");
            SetTooltip(_settingsButton, "MENU");
            SetTooltip(_messagingButton, "CHAT");
            SetTooltip(_playButton, "SUBMIT TURN");
        }

        public void HideCornerTooltips()
        {
            SetTooltip(_backButton, null);
            SetTooltip(_settingsButton, null);
            SetTooltip(_messagingButton, null);
            SetTooltip(_playButton, null);
        }

        public void ShowScoreboardTooltip()
        {
            SetTooltip(_scoreboardButton, "SCOREBOARD");
        }

        public void HideScoreboardTooltip()
        {
            SetTooltip(_scoreboardButton, null);
        }

        public void ShowPerksTooltip()
        {
            SetTooltip(_hero, "HERO");
            SetTooltip(_activePerk, "ACTIVE PERK");
            SetTooltip(_passivePerk, "PASSIVE PERK");
        }

        public void HidePerksTooltip()
        {
            SetTooltip(_hero, null);
            SetTooltip(_activePerk, null);
            SetTooltip(_passivePerk, null);
        }

        public void ShowMoneyTooltip()
        {
            SetTooltip(_moneyIcon, "MONEY");
        }

        public void HideMoneyTooltip()
        {
            SetTooltip(_moneyIcon, null);
        }

        public void ShowPlayTooltip()
        {
            SetTooltip(_playButton, "SUBMIT TURN");
        }

        public void HidePlayTooltip()
        {
            SetTooltip(_playButton, null);
        }

        public void ShowPowerTooltip()
        {
            SetTooltip(_activePerk, "POWER");
        }

        public void HidePowerTooltip()
        {
            SetTooltip(_activePerk, null);
        }

        public void ShowOptionsTooltip()
        {
            SetTooltip(_settingsButton, "MENU");
        }

        public void HideOptionsTooltip()
        {
            SetTooltip(_settingsButton, null);
        }

        private static void SetTooltip(Control control, string text)
        {
            if (control != null)
            {
                control.Tooltip = text;
                control.IsHighlighted = text != null;
            }
        }
        #endregion

        /// <summary>
        /// Hero, active perk button and passive perk of the local player. Tapping the hero or the
        /// passive perk shows its details; tapping the perk button uses the perk once the power
        /// covers its cost, or else shows how far it is charged.
        /// </summary>
        private void CreateActionPane(PlayerStats stats)
        {
            if (stats.ActivePerk != Tanks2Engine.Perks.ActivePerk.None)
            {
                _activePerk = new ActivePerkControl(Screen, ActionPane, stats, _playerIndex);
                _activePerk.Clicked += (s, e) =>
                {
                    var perk = _turnBuilder.Game.PlayerStats[_playerIndex].ActivePerk;
                    var power = _turnBuilder.Game.PlayerStats[_playerIndex].Power;
                    if (_activePerk.IsUsable && power >= ActivePerkInfo.GetCost(perk))
                    {
                        Raise(ActivePerk);
                    }
                    else
                    {
                        new PerkItemPopup(Screen, PerkUiInfo.GetPerkUiInfo(perk), _activePerk.PowerPercent);
                    }
                };
            }

            if (stats.HeroUnit != UnitType.None)
            {
                _hero = CreatePerkIcon(PerkUiInfo.GetPerkUiInfo(stats.HeroUnit), 0);
            }

            if (stats.PassivePerk != PassivePerk.None)
            {
                _passivePerk = CreatePerkIcon(PerkUiInfo.GetPerkUiInfo(stats.PassivePerk), ActionPane.WidthInVixels - 150);
            }
        }

        private SpriteControl CreatePerkIcon(PerkUiInfo info, float x)
        {
            var icon = new SpriteControl(Screen, ActionPane, info.Sprite) { Scale = 0.6f, IsButton = true };
            icon.RelativePositionInVixels = new Vector2(x + 75 - icon.WidthInVixels / 2, 12 + ActionPane.HeightInVixels / 2 - icon.HeightInVixels / 2);
            icon.Clicked += (s, e) => new PerkItemPopup(Screen, info, null);
            return icon;
        }

        private static void SetEnabled(Control control, bool enabled)
        {
            // Set only on a change: the screen sets these every frame, and StyledButton resets its
            // opacity whenever IsEnabled is set.
            if (control.IsEnabled != enabled)
            {
                control.IsEnabled = enabled;
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

/*
 * Runs the end-of-game popup as a chain of stages inside one container: a game summary with a fun
 * rating, the gold earned, the experience earned, then one screen for each item unlocked by the
 * level gain. The constructor works out the outcome, the raw coin and XP awards, the multipliers
 * and the unlock list, builds the first stage and disables the screen's other controls.
 * AnimateToStage builds one stage's widgets with fly-in animations and queues a matching exit
 * animation for each in _hideAnimations. Each stage's continue button calls AnimateToStage with
 * the next stage, which first plays and empties that queue and only then builds. Update drives the
 * per-frame coin count-up and the XP bar fill for whichever stage is current. Close puts the
 * disabled controls back and either raises Closed or removes the popup.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using MelneLor.Sounds;
using Tanks2Engine.Config;
using Tanks2Engine.Earnables;
using Tanks2Engine.Game;
using Tanks2Engine.Objectives;
using Tanks2Engine.Perks;
using Tanks2Engine.Utilities;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Animations;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI.Effects;
using Tanks2WP8.Menus;
using Tanks2WP8.Perks;
using Tanks2WP8.Platform;

namespace Tanks2WP8.GameUI
{
    /// <summary>
    /// This is shown at the end of the game. Has Win, Lose animation. Also has rating
    /// </summary>
    public class EndOfGameControl : Control
    {
        #region Fields

        /// <summary>
        /// Fractional coin count that Update moves upward during the gold stage; only its integer
        /// part is shown, and only when that integer goes up.
        /// </summary>
        private double _currentCoins;
        private TextBlock _coinTotalText;
        /// <summary>
        /// Counter box that holds _coinTotalText. UpdateCoinTotal sizes its width to the text and
        /// places the add-coins button just to its right.
        /// </summary>
        private NineGrid _coinTotalContainer;
        private SpriteControl _addCoinsButton;
        /// <summary>
        /// Coin balance read from EarnableManager when the gold stage is built. The count-up target
        /// is this value plus _coinsToAward times _coinMultiplier, and Update replaces it if the
        /// manager's balance grows past that target.
        /// </summary>
        private int _coinTotal;
        /// <summary>
        /// Forces at least one pass of the XP-fill branch in Update, so the progress text and bar
        /// are filled in even when the game awarded no XP and _currentXp already equals _endingXp.
        /// </summary>
        private bool _hasInitializedXpUi;
        /// <summary>
        /// XP multiplier: 2 with the DoubleDown perk on a win, 0 with it on a loss, 1 without it,
        /// and that result times GameConfig's XpBoostFactor when the XpBoost durable is owned.
        /// </summary>
        private double _xpMultipler;
        private double _coinMultiplier;
        /// <summary>
        /// Both flags decide whether perk and boost icons pop over the award labels before their
        /// numbers change to the multiplied values.
        /// </summary>
        private bool _hasDoubleDown;
        private bool _hasXpBoost;
        private TextBlock _levelTextBlock;
        /// <summary>
        /// Stored upper-cased; shown in the OPPONENT box and in the "RESIGNED" line when the
        /// opponent resigned.
        /// </summary>
        private readonly string _opponentName;
        /// <summary>
        /// XP at the moment the popup opens, before any award; the XP animation rate and the sound
        /// pitch are measured from it.
        /// </summary>
        private readonly int _startingXp;
        /// <summary>
        /// Level reached at _endingXp; compared with the starting level only to pick which items
        /// count as unlocked.
        /// </summary>
        private int _endingLevel;
        /// <summary>
        /// Level shown in the experience stage; it starts at the level for the starting XP and
        /// Update raises it one step at a time as the bar passes each threshold.
        /// </summary>
        private int _currentLevel;
        /// <summary>
        /// Target XP for the bar, capped at the XP of the maximum level.
        /// </summary>
        private readonly int _endingXp;
        /// <summary>
        /// Animated XP value; Update moves it from _startingXp toward _endingXp and never past it.
        /// </summary>
        private float _currentXp;
        private readonly TurnBuilder _turnBuilder;
        private readonly int _playerIndex;
        private readonly bool _win;
        /// <summary>
        /// Index of the player who resigned: 0 for Player1Resigned, 1 for Player2Resigned, -1 when
        /// nobody resigned.
        /// </summary>
        private readonly int _playerResigned;
        private readonly ControlBasedScreen _parentScreen;
        /// <summary>
        /// Half-second wait before the XP bar starts filling. Update subtracts each frame's elapsed
        /// time from it while the experience stage is current.
        /// </summary>
        private TimeSpan _animationDelay = TimeSpan.FromSeconds(0.5);

        #endregion

        #region Events

        /// <summary>
        /// Raised by Close. When any handler is attached, Close does not remove the popup itself,
        /// so removal is left to the handler.
        /// </summary>
        public event EventHandler Closed;

        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Works out everything the later stages show before any widget is built: outcome,
        /// resignation, raw awards, multipliers, ending XP and level, and the list of unlocks. Then
        /// it sizes the popup to the screen, builds the dim background and the container, shows the
        /// score stage and disables every other control on the screen.
        /// </summary>
        public EndOfGameControl(ControlBasedScreen parentScreen, TurnBuilder turnBuilder, string opponentName, bool isMultiplayer, int playerIndex) : 
            base(parentScreen)
        {
        	Logger.Instance.LogEvent("GoToEndOfGame");
            // Upper-cased here once, so every place that shows the name gets the same form.
            _opponentName = opponentName.ToUpper();
            _currentLevel = LevelInfo.GetLevelBasedOnXp(EarnableManager.Instance.Xp);
            _currentXp = _startingXp = EarnableManager.Instance.Xp;
            _playerIndex = playerIndex;
            _turnBuilder = turnBuilder;
            _parentScreen = parentScreen;
            // A missing turn builder counts as a win; otherwise the turn builder decides for this
            // player's index.
            _win = _turnBuilder == null || _turnBuilder.IsWinner(_playerIndex);
            // Maps the game status to the index of the resigning player, giving -1 when there is
            // no turn builder or no resignation.
            _playerResigned = _turnBuilder != null ? _turnBuilder.Game.Status == GameStatus.Player1Resigned ? 0 :
                _turnBuilder.Game.Status == GameStatus.Player2Resigned ? 1 : -1 : -1;

            // The win or lose sound is skipped only when someone resigned within the first two
            // moves. The score stage uses the same test to show a draw banner instead of victory
            // or defeat.
            if (_playerResigned == -1 || (_turnBuilder != null && _turnBuilder.Game.MoveNumber>2))
            {
                SoundManager.Instance.PlayEffect("GameOver" + (_win ? "Win" : "Lose"));
            }

            // Raw XP per display label, before any multiplier. The experience stage makes one
            // entry per key, and the multiplier is applied to each shown amount and to the total
            // when _endingXp is computed.
            _xpToAward = new Dictionary<string, int>();
            // Each label sums the XP of the objectives in its array. A label whose total is 0 is
            // never added, so the experience stage lists only the kinds of XP actually earned.
            var objectiveMap = new Dictionary<string, GameObjective[]>()
                {
                    {"GAME VICTORY", new [] { GameObjective.BeatOpponent}},
                    {"GAME DEFEAT", new [] { GameObjective.LoseGame}},
                    {"UNITS KILLED", new [] { GameObjective.Destroy }},
                    {"CITIES CAPTURED", new [] { GameObjective.CaptureCities}},
                    {"BARRACKS CAPTURED", new [] { GameObjective.CreateBases}},
                };

            this._hasDoubleDown = turnBuilder.Game.PlayerStats[playerIndex].PassivePerk == PassivePerk.DoubleDown;
            _hasXpBoost = EarnableManager.Instance.HasDurable(DurablePurchase.XpBoost);
            // Worked values: DoubleDown and a win with a boost factor of 1.5 give 2 × 1.5 = 3;
            // DoubleDown and a loss give 0 whatever the boost; neither gives 1.
            this._xpMultipler = (this._hasDoubleDown ? (this._win ? 2 : 0) : 1)* (this._hasXpBoost ? GameConfig.Instance.XpBoostFactor : 1);
            // Coins only follow DoubleDown; the XP boost does not change them. A DoubleDown loss
            // gives 0, so the shown award becomes +0 and the balance does not count up.
            this._coinMultiplier = (this._hasDoubleDown ? (this._win ? 2 : 0) : 1);
            // With no earned objectives both awards stay empty, so the score stage's continue
            // button leads straight to closing.
            if (turnBuilder.Game.PlayerStats[playerIndex].ObjectivesEarned != null)
            {
                foreach (var objective in turnBuilder.Game.PlayerStats[playerIndex].ObjectivesEarned)
                {
                    // Each earned objective adds its own coin value, so an objective earned three
                    // times adds its coins three times.
                    _coinsToAward += GameObjectiveInfo.GetCoinsForObjective(objective, isMultiplayer);
                }
                foreach (var award in objectiveMap.Keys)
                {
                    var amount = 0;
                    foreach (var go in objectiveMap[award])
                    {
                        // XP for one objective times how often it appears in the earned list. For
                        // example, three Destroy objectives worth 10 XP each put 30 under "UNITS
                        // KILLED".
                        amount += GameObjectiveInfo.GetXpForObjective(go, isMultiplayer) *
                                    turnBuilder.Game.PlayerStats[playerIndex].ObjectivesEarned.Count(x => x == go);
                    }
                    if (amount>0)
                    {
                        _xpToAward.Add(award, amount);
                    }
                }
            }
            // Total raw XP times the multiplier, truncated to int, added to the current XP and
            // capped at the XP for the maximum level. For example 900 XP plus awards of 100 and 50
            // at multiplier 2 gives 900 + 300 = 1200.
            _endingXp = Math.Min(LevelInfo.GetXpForLevel(LevelInfo.MaxLevel), EarnableManager.Instance.Xp + (int)(_xpToAward.Sum(x => x.Value)*this._xpMultipler));
            _endingLevel = LevelInfo.GetLevelBasedOnXp(this._endingXp);

            _unlocks = new List<PerkUiInfo>();
            // Unlocks can only exist when the awards move the player up at least one level.
            if (_endingLevel > _currentLevel)
            {
                var perks = PerkUiInfo.GetAllPerks();
                // Walks every level gained, inclusive at both ends and in rising order. From level
                // 4 to level 6 it collects items unlocking at 5 and then at 6, and the unlocks
                // stage shows them front to back.
                for (var i = _currentLevel + 1; i <= _endingLevel; i++)
                {
                    // FindAll returns a list even when nothing matches, so an empty batch just
                    // adds nothing.
                    var currentBatch =perks.FindAll(x => x.UnlockLevel == i);
                    if (currentBatch!=null && currentBatch.Count>0)
                    {
                        _unlocks.AddRange(currentBatch);
                    }
                }
            }

            // The popup covers the whole screen so that its dim background covers it too.
            WidthInVixels = ResolutionProvider.SizeInVixels.X;
            HeightInVixels = ResolutionProvider.SizeInVixels.Y;

            // Popup background
            var background = new RectangleControl(parentScreen, this)
            {
                Color = Color.Black,
                Opacity = 0.1f,
                WidthInVixels = ResolutionProvider.SizeInVixels.X,
                HeightInVixels = ResolutionProvider.SizeInVixels.Y,
            };
            // Fades the dim layer from fully clear to half opacity over 0.4 seconds.
            new ControlOpacityAnimation(background, TimeSpan.FromSeconds(0.4), 0.0f, 0.5f).Start();

            // Container
            this._container = new NineGrid(parentScreen, this,
                SpriteSheet.GetSheet("Popover2").GetSprite("GameOverContainer"));
            // Centred horizontally and placed 250 down. The 1400 height below is only a start
            // value; each stage animates the height to fit its content.
            this._container.RelativePositionInVixels = new Vector2(
                (ResolutionProvider.SizeInVixels.X - this._container.WidthInVixels) / 2,
                250);
            this._container.HeightInVixels = 1400;



            // Must exist before the first AnimateToStage call, which reads its Count.
            this._hideAnimations = new List<IAnimation>();

            // The score stage is always the first thing shown.
            this.AnimateToStage(Stage.Score);

            // Saves each sibling's enabled state before turning it off, so Close can restore
            // exactly what was there rather than enabling everything.
            this._siblingControlEnabledState = new Dictionary<Control, bool>();
            foreach (var control in parentScreen.Controls)
            {
                // The popup itself stays enabled so its own buttons keep working.
                if (control == this)
                {
                    continue;
                }
                this._siblingControlEnabledState.Add(control, control.IsEnabled);
                control.IsEnabled = false;
            }
        }
        #endregion

        #region Properties and Indexers
        /// <summary>
        /// Fun rating chosen in the score stage, or 0 while no rating control exists. The field
        /// keeps the control after its exit animation removes it, so the value can still be read
        /// after the popup moves on.
        /// </summary>
        public int Rating
        {
            get { return this._ratingControl == null ? 0 : this._ratingControl.Rating; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds one stage in two phases. If exit animations from the previous stage are queued,
        /// it plays them all at once and calls itself again when they finish. With the queue empty
        /// it either closes or builds the new stage's widgets and their fly-ins, queues their
        /// exits, places the continue button, resizes the container and records the stage for
        /// Update.
        /// </summary>
        private void AnimateToStage(Stage stage)
        {
            if (this._hideAnimations.Count > 0)
            {
                // The group takes its own array copy of the queue, so the queue can be emptied
                // right away without touching the animations about to play.
                var popAnimations = new AnimationGroup(_hideAnimations.ToArray());
                popAnimations.Complete += (s, e) => AnimateToStage(stage);
                // Emptying the queue before the group finishes is what lets the recursive call on
                // Complete go on to build the stage instead of looping back here.
                this._hideAnimations.Clear();
                popAnimations.Start();
                return;
            }

            // Close is not a visible stage: it ends the chain and never reaches the title lookup
            // below.
            if (stage == Stage.Close)
            {
                // After a win, and only while the saved settings still ask for it, a rate-the-game
                // dialog appears before closing.
                if (_win && PlatformDependencies.Settings.ShouldPromptForReview)
                {
                    // The popup hides while the dialog is up and closes for good when the dialog
                    // does.
                    this.IsVisible = false;
                    var d = new DialogPopup(Screen, "RATE GAME",
                        "If you enjoy Steel Tactics, please let others know by rating our game in the marketplace.",
                        "RATE GAME", false);
                    d.Closed += (s, e) =>
                    {
                        // The flag is cleared and saved when the dialog closes, so the prompt is
                        // not shown again.
                        PlatformDependencies.Settings.ShouldPromptForReview = false;
                        PlatformDependencies.Settings.SaveChanges();
                        this.Close();
                    };
                    // The action button opens the platform's marketplace review page; closing
                    // still goes through the Closed handler above.
                    d.ActionPressed += (s, e) => PlatformDependencies.Navigation.OpenMarketplaceReviewPage();
                }
                else
                {
                    this.Close();
                }
                return;
            }

            // Title text for each buildable stage, looked up by the stage passed in.
            var stageDictionary = new Dictionary<Stage, StageInfo>()
			{
				{ Stage.Score, new StageInfo() { Title = "GAME SUMMARY" } },
				{ Stage.Gold, new StageInfo() { Title = "GOLD" } },
				{ Stage.Experience, new StageInfo() { Title = "EXPERIENCE" } },
				{ Stage.Unlocks, new StageInfo() { Title = "UNLOCKED" } },
				{ Stage.Rematch, new StageInfo() { Title = "REMATCH" } },
			};

            var stageTitle = new TextBlock(this._parentScreen, this._container, stageDictionary[stage].Title, FontSize.Large,
                UIConstants.TextColor)
            {
                RelativePositionInVixels = new Vector2(86, 60)
            };

            // Pattern used for every widget: it slides in from an offset of (-150,-150) back to
            // where it was placed, and a matching exit is queued that slides it toward (550,-550)
            // and then removes it. Any new widget needs both halves, or it stays on screen into
            // the next stage.
            new ControlPositionAnimation(stageTitle, TimeSpan.FromSeconds(0.1), new Vector2(-150, -150), Vector2.Zero).Start();
            this._hideAnimations.Add(new SequentialAnimations(
                new ControlPositionAnimation(stageTitle, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                new RemoveControlAnimation(stageTitle)));

            // A new continue button is made for each stage, and the old one is removed with that
            // stage's exit, so click handlers never pile up. Each case below wires Clicked to the
            // stage that follows; the button is placed after the switch.
            var continueButton = new StyledButton(this._parentScreen, this._container, "CONTINUE", true);
            // Vertical layout cursor in container space; each case moves it down past its content,
            // and the button and container height are worked out from where it ends.
            var currentHeightPosition = 210f;
            
            switch (stage)
            {
                case Stage.Score:
                    {
                        var title = new SpriteControl(this._parentScreen, this._container, SpriteSheet.GetSheet("Popover2").GetSprite("GameOverTitle"))
                        {
                            RelativePositionInVixels = new Vector2(22, currentHeightPosition)
                        };

                        new ControlPositionAnimation(title, TimeSpan.FromSeconds(0.2), new Vector2(-150, -150), Vector2.Zero).Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(title, TimeSpan.FromSeconds(0.2), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(title)));

                        // The victory or defeat banner is used unless someone resigned within the
                        // first two moves (MoveNumber below 3), in which case a draw banner is
                        // shown, matching the sound choice in the constructor.
                        var titleBanner = "GameOver" + ((_playerResigned <= -1 || _turnBuilder.Game.MoveNumber >= 3) ? (_win ? "Victory" : "Defeat") : "Draw");
                        var titleSprite = new SpriteControl(this._parentScreen, title,
                            SpriteSheet.GetSheet("Popover").GetSprite(titleBanner));
                        titleSprite.RelativePositionInVixels = new Vector2(title.WidthInVixels / 2 - titleSprite.WidthInVixels / 2, 47);

                        // When someone resigned, a line under the banner says who: "YOU" when the
                        // resigning index is this player's, otherwise the opponent's name.
                        if (_playerResigned != -1)
                        {
                            var resignedText = new TextBlock(this._parentScreen, titleSprite,
                                (_playerResigned != _playerIndex ? this._opponentName.ToUpper() : "YOU") + " RESIGNED",
                                FontSize.Small, UIConstants.TextColor)
                            {
                                Alignment = TextAlignment.Center
                            };
                            // Centred on the banner's bottom edge; the banner then moves up 15 to
                            // make room.
                            resignedText.RelativePositionInVixels = new Vector2(resignedText.Parent.WidthInVixels / 2, resignedText.Parent.HeightInVixels - 1);
                            titleSprite.RelativePositionInVixels -= new Vector2(0, 15);
                        }

                        // Moves the cursor past the title strip plus a 20-vixel gap.
                        currentHeightPosition += title.HeightInVixels + 20;

                        // Panel holding the two rows of stats, centred in the container and
                        // sliding in while it scales up from 0.2.
                        var sectionBackground = new SpriteControl(this._parentScreen, this._container,
                                                                  SpriteSheet.GetSheet("Popover2").
                                                                      GetSprite("GameOverScoreContainer"));
                        sectionBackground.RelativePositionInVixels = new Vector2(
                                _container.WidthInVixels / 2 - sectionBackground.WidthInVixels / 2,
                                currentHeightPosition);

                        new ControlPositionAnimation(sectionBackground, TimeSpan.FromSeconds(0.3), new Vector2(-150, -150)
            , Vector2.Zero).Start();
                        new ControlScaleAnimation(sectionBackground, TimeSpan.FromSeconds(0.4), 0.2f, 1).Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(sectionBackground, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(sectionBackground)));

                        // Row layout in panel space: currentX runs left to right with 20-vixel
                        // gaps, and maxY is the row's top edge.
                        var currentX = 30f;
                        var maxY = 0f;

                        //Opponent
                        var opponentName = new StyledTextBlock(this._parentScreen, sectionBackground, this._opponentName, "OPPONENT", true)
                        {
                        };
                        // First row sits at 31 plus the title overhang, so the small titles above
                        // each box stay inside the panel.
                        maxY = 31 + opponentName.TitleHeightOverhang;
                        opponentName.RelativePositionInVixels = new Vector2(currentX + opponentName.TitleWidthOverhang, maxY);
                        currentX += opponentName.TotalWidthInVixels + 20;

                        //Map
                        var mapName = new StyledTextBlock(this._parentScreen, sectionBackground,
                                                          _turnBuilder != null ? _turnBuilder.Game.Map.UiName.ToUpper() : "BOOM TOWN",
                                                          "MAP", true);
                        mapName.RelativePositionInVixels = new Vector2(currentX + mapName.TitleWidthOverhang, maxY);
                        currentX += mapName.TotalWidthInVixels + 20;


                        //Rounds
                        var rounds = new StyledTextBlock(this._parentScreen, sectionBackground, (_turnBuilder != null? (this._turnBuilder.Game.MoveNumber/2).ToString() : "20"), "ROUNDS",
                                                         true);
                        // Rounds is right-aligned 20 vixels in from the panel's right edge,
                        // including its title overhang.
                        rounds.RelativePositionInVixels = new Vector2(sectionBackground.WidthInVixels - rounds.WidthInVixels - rounds.TitleWidthOverhang - 20,
                                                                   maxY);
                        // Gap between the right end of the map box and the left end of the rounds
                        // box. For example, rounds starting at 700 with a 40 overhang and the map
                        // box ending at 500 give 700 − 40 − 500 = 160.
                        var nextSpacing = rounds.RelativePositionInVixels.X -rounds.TitleWidthOverhang-(mapName.RelativePositionInVixels.X+mapName.WidthInVixels+mapName.TitleWidthOverhang);
                        // With room to spare the map box is centred on the panel instead of packed
                        // after the opponent box.
                        if (nextSpacing>20)
                        {
                                mapName.RelativePositionInVixels = new Vector2(sectionBackground.WidthInVixels/2 - mapName.WidthInVixels/2,
                                                                   mapName.RelativePositionInVixels.Y);
                        }

                        // Second row starts back at the left, one row height plus 31 further down.
                        currentX = 30f;
                        maxY += 31 + rounds.TotalHeightInVixels;

                        //Kills
                        var teamKills = 0;
                        var enemyKills = 0;
                        // Kills are this player's Destroy objectives; with no objective list they
                        // stay 0.
                        if (_turnBuilder.Game.PlayerStats[_playerIndex].ObjectivesEarned!=null)
                        {
                            teamKills = _turnBuilder.Game.PlayerStats[_playerIndex].ObjectivesEarned.Count(o => o == GameObjective.Destroy);
                        }
                        // 1 - _playerIndex assumes exactly two players, indexed 0 and 1. Deaths
                        // are the opponent's Destroy count.
                        if (_turnBuilder.Game.PlayerStats[1 - _playerIndex].ObjectivesEarned != null)
                        {
                            enemyKills = _turnBuilder.Game.PlayerStats[1 - _playerIndex].ObjectivesEarned.Count(o => o == GameObjective.Destroy);
                        }

                        // The three boxes are first packed left to right from x = 30; the loop
                        // further down spreads the last two out again.
                        var kills = new StyledTextBlock(this._parentScreen, sectionBackground, teamKills.ToString(), "KILLS",
                                                        true);
                        kills.RelativePositionInVixels = new Vector2(currentX + kills.TitleWidthOverhang, maxY);

                        currentX += kills.TotalWidthInVixels + 20;

                        // Deaths
                        var deaths = new StyledTextBlock(this._parentScreen, sectionBackground, enemyKills.ToString(), "DEATHS",
                                                         true);
                        deaths.RelativePositionInVixels = new Vector2(currentX + deaths.TitleWidthOverhang, maxY);

                        currentX += deaths.TotalWidthInVixels+20;
                        // City points are shown through ToUIString; "0" without a turn builder.
                        var points = new StyledTextBlock(this._parentScreen, sectionBackground,
                                                         _turnBuilder != null ? _turnBuilder.Game.PlayerStats[_playerIndex].CityPoints.ToUIString() : "0",
                                                         "POINTS", true);
                        points.RelativePositionInVixels = new Vector2(currentX + points.TitleWidthOverhang, maxY);

                        currentX += points.TotalWidthInVixels + 20;

                        // Spreads the three boxes across the panel: the width less 50, less their
                        // total widths, split over the 2 gaps and never under 5. For example a
                        // 900-wide panel with boxes 200, 150 and 250 wide gives (900 − 50 − 600) /
                        // 2 = 125.
                        var statsSpacing = sectionBackground.WidthInVixels - 50;
                        var multStatsLabels = new[] {kills, deaths, points};
                        foreach (var statLabel in multStatsLabels)
                        {
                            statsSpacing -= statLabel.TotalWidthInVixels;
                        }
                        statsSpacing = statsSpacing/(multStatsLabels.Length-1);
                        statsSpacing = Math.Max(5, statsSpacing);

                        // Starts at the second box, so kills keeps its packed position and each
                        // later box begins after the previous box's right end, its overhang and
                        // the spacing.
                        for(var i = 1; i < multStatsLabels.Length; i ++)
                        {
                            multStatsLabels[i].RelativePositionInVixels = new Vector2(multStatsLabels[i-1].RelativePositionInVixels.X + multStatsLabels[i-1].WidthInVixels + multStatsLabels[i-1].TitleWidthOverhang + statsSpacing + multStatsLabels[i].TitleWidthOverhang, maxY);
                        }

                        // Moves the cursor past the panel plus a 60-vixel gap.
                        currentHeightPosition += sectionBackground.HeightInVixels + 60;

                        //How fun was it
                        var howFun = new TextBlock(_parentScreen, _container, "HOW FUN WAS THAT GAME?", FontSize.Small,
                                                   UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(_container.WidthInVixels / 2, currentHeightPosition),
                            Alignment = TextAlignment.Center
                        };
                        new ControlPositionAnimation(howFun, TimeSpan.FromSeconds(0.4), new Vector2(-150, -150)
            , Vector2.Zero).Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(howFun, TimeSpan.FromSeconds(0.4), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(howFun)));
                        currentHeightPosition += howFun.HeightInVixels + 5;

                        // Ratings
                        this._ratingControl = new RatingControl(this._parentScreen, _container);
                        this._ratingControl.RelativePositionInVixels = new Vector2(_container.WidthInVixels / 2 - _ratingControl.WidthInVixels / 2, currentHeightPosition);
                        new ControlPositionAnimation(_ratingControl, TimeSpan.FromSeconds(0.5), new Vector2(-150, -150)
            , Vector2.Zero).Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(_ratingControl, TimeSpan.FromSeconds(0.5), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(_ratingControl)));
                        currentHeightPosition += _ratingControl.HeightInVixels;

                        // Continue button
                        continueButton.Clicked += (s, e) => this.AnimateToStage(_coinsToAward > 0 ? Stage.Gold : (_xpToAward.Count > 0 ? Stage.Experience : Stage.Close));
                        break;
                    }
                case Stage.Gold:
                    {
                        // Takes the current balance as the start of the count-up; Update reads
                        // both fields and counts from here to the balance plus the multiplied
                        // award.
                        this._coinTotal= EarnableManager.Instance.Coins;
                        this._currentCoins = this._coinTotal;

                        // Two boxes: the local one is a ribbon backdrop, and the field is the
                        // counter box that holds the number and sets where the add-coins button
                        // goes.
                        var coinTotalContainer = new NineGrid(Screen, _container, SpriteSheet.GetSheet("Barracks").GetSprite("RibbonContainer"));

                        this._coinTotalContainer = new NineGrid(Screen, _container,
                                                     SpriteSheet.GetSheet("Menus").GetSprite("CoinTotal"));
                        var coinsLabel = new SpriteControl(Screen, _container, SpriteSheet.GetSheet("Menus").GetSprite("LargeCoins"));
                        this._addCoinsButton = new SpriteControl(Screen, _container, SpriteSheet.GetSheet("Menus").GetSprite("CoinAdd")){ IsButton = true };
                        // Coin icon at x = 40, raised 30 above the cursor so it overlaps the
                        // ribbon's top.
                        coinsLabel.RelativePositionInVixels = new Vector2(40, currentHeightPosition-30f);
                        // The ribbon starts at the icon's horizontal middle, is 80% of the icon's
                        // height, and reaches to 100 vixels short of the container's right edge.
                        coinTotalContainer.RelativePositionInVixels = new Vector2(coinsLabel.RelativePositionInVixels.X+coinsLabel.WidthInVixels/2, currentHeightPosition);
                        coinTotalContainer.HeightInVixels = coinsLabel.HeightInVixels*0.8f;
                        coinTotalContainer.WidthInVixels = _container.WidthInVixels -coinTotalContainer.RelativePositionInVixels.X-100;

                        // Counter box shares the ribbon's x and is centred on it vertically.
                        this._coinTotalContainer.RelativePositionInVixels = new Vector2(coinTotalContainer.RelativePositionInVixels.X,
                                                              coinTotalContainer.RelativePositionInVixels.Y + coinTotalContainer.HeightInVixels/2 - this._coinTotalContainer.HeightInVixels / 2);
                        this._coinTotalText = new TextBlock(Screen, this._coinTotalContainer, this._coinTotal.ToUIString(), FontSize.Medium, UIConstants.TextColor);
                        // Text starts 115 into the counter box, leaving room on the left, and is
                        // centred vertically with a 5-vixel downward nudge.
                        this._coinTotalText.RelativePositionInVixels = new Vector2(115, 5 + this._coinTotalText.Parent.HeightInVixels / 2 - this._coinTotalText.HeightInVixels / 2);

                        // Opens the coin refill popup; while this stage is current, Update takes
                        // any growth in the balance beyond the count-up target.
                        this._addCoinsButton.Clicked += (s, e) => new StoreCoinRefillPopup(Screen);

                        // The ribbon, counter, icon, button and text fly in from twice the screen
                        // width to the left and 400 up, with exponential easing and delays stepped
                        // from 0.2 to 0.5 seconds so they land one after another.
                        new ControlPositionAnimation(coinTotalContainer, TimeSpan.FromSeconds(0.4), new Vector2(-ResolutionProvider.SizeInVixels.X*2, -400),
                                                     new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.2)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(coinTotalContainer, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(coinTotalContainer)));
                        new ControlPositionAnimation(_coinTotalContainer, TimeSpan.FromSeconds(0.4), new Vector2(-ResolutionProvider.SizeInVixels.X*2, -400),
                                                     new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.3)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(_coinTotalContainer, TimeSpan.FromSeconds(0.2), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(_coinTotalContainer)));
                        new ControlPositionAnimation(coinsLabel, TimeSpan.FromSeconds(0.4),
                                                     new Vector2(-ResolutionProvider.SizeInVixels.X*2, -400), new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.4)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(coinsLabel, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(coinsLabel)));
                        new ControlPositionAnimation(this._addCoinsButton, TimeSpan.FromSeconds(0.4),
                                                     new Vector2(-ResolutionProvider.SizeInVixels.X*2, -400), new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.5)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._addCoinsButton, TimeSpan.FromSeconds(0.4), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._addCoinsButton)));
                        new ControlPositionAnimation(this._coinTotalText, TimeSpan.FromSeconds(0.4),
                                                     new Vector2(-ResolutionProvider.SizeInVixels.X*2, -400), new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.4)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._coinTotalText, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._coinTotalText)));

                        // Sets the first number, sizes the counter box and places the add-coins
                        // button. It has to run after the text and button exist, and it stores the
                        // value in the text's Tag, which Update compares against.
                        this.UpdateCoinTotal(this._coinTotal);
                        currentHeightPosition += coinTotalContainer.HeightInVixels + 60;

                        // Grid of award labels: the container sits at x = 76 under the ribbon, and
                        // the cursors are then reset so labels are placed in the container's own
                        // space.
                        var currentX = 76f;
                        var startingY = currentHeightPosition;
                        var maxY = 0f;
                        var col = 0;

                        var awardsContainer = new Control(this._parentScreen, this._container);
                        awardsContainer.RelativePositionInVixels = new Vector2(currentX, startingY);
                        currentX = 0;
                        startingY = 0;

                        // One "+1" label per coin awarded, so 6 coins make 6 labels.
                        for (int i = 0; i < _coinsToAward; i++)
                        {
                            // Trailing spaces leave room inside the label for the coin icon. Label
                            // i flies in after 0.2 + i/5 seconds and plays the coin sound when it
                            // lands, so the sixth label (i = 5) starts at 1.2 seconds; its exit
                            // lasts 0.2 + i/20 seconds.
                            var coinLabel = new StyledTextBlock(this._parentScreen, awardsContainer, "+1   ", string.Empty, true)
                            {
                                RelativePositionInVixels = new Vector2(currentX, startingY),
                            };
                            (new SequentialAnimations(new ControlPositionAnimation(coinLabel, TimeSpan.FromSeconds(0.4),
                                         new Vector2(-ResolutionProvider.SizeInVixels.X*2, -400), new Vector2(0, 0))
               {
                   EaseFunction = EaseFunction.Exponential,
                   Delay = TimeSpan.FromSeconds(0.2+ i/5.0),
               }, new ActionAnimation(() => SoundManager.Instance.PlayEffect("EarnCoins")))).Start();
                            this._hideAnimations.Add(new SequentialAnimations(
                                                         new ControlPositionAnimation(coinLabel, 
                                                         TimeSpan.FromSeconds(0.2+ i /20.0), Vector2.Zero, new Vector2(550, -550)),
                                                         new RemoveControlAnimation(coinLabel)));
                            // Coin icon sits at the label's right end, 9 in from the edge and
                            // centred vertically with a 1-vixel lift.
                            var bg =new SpriteControl(Screen,coinLabel,SpriteSheet.GetSheet("Store").GetSprite("CoinIcon"));
                            bg.RelativePositionInVixels = new Vector2(coinLabel.WidthInVixels - bg.WidthInVixels - 9, -1 + (coinLabel.HeightInVixels / 2 - bg.HeightInVixels / 2));

                            // With DoubleDown, a perk icon pops over each label once the label has
                            // landed, the label's number changes to the multiplied value, and the
                            // icon fades and shrinks away.
                            if (this._hasDoubleDown)
                            {
                                var doubleDownIcon = new SpriteControl(Screen, coinLabel, PerkUiInfo.GetPerkUiInfo(PassivePerk.DoubleDown).Sprite)
                                {
                                    Scale = 0
                                };
                                doubleDownIcon.RelativePositionInVixels = new Vector2(doubleDownIcon.Parent.WidthInVixels / 2 - doubleDownIcon.WidthInVixels / 2, 65 + doubleDownIcon.Parent.HeightInVixels / 2 - doubleDownIcon.HeightInVixels);

                                // Starts at 0.6 + i/5 seconds, which is the label's delay plus its
                                // 0.4-second flight; the scale runs from 0.1 to 0.8 with the same
                                // elastic easing and delay.
                                var doubleDownIconAppear = new ControlOpacityAnimation(doubleDownIcon, TimeSpan.FromSeconds(1), 0, 1)
                                {
                                    EaseFunction = EaseFunction.Elastic,
                                    Delay = TimeSpan.FromSeconds(0.6 + i / 5.0)
                                };

                                var doubleDownIconFade = new ControlOpacityAnimation(doubleDownIcon, TimeSpan.FromSeconds(0.5), 1, 0);

                                var doubleDownIconDisappear = new AnimationGroup(
                                        doubleDownIconFade,
                                            new ControlScaleAnimation(doubleDownIcon, TimeSpan.FromSeconds(0.5), 1, 0));

                                var doubleDownAnimation = new SequentialAnimations(
                                    new AnimationGroup(
                                        doubleDownIconAppear,
                                        new ControlScaleAnimation(doubleDownIcon, TimeSpan.FromSeconds(1), 0.1f, 0.8f)
                                        {
                                            EaseFunction = EaseFunction.Elastic,
                                            Delay = TimeSpan.FromSeconds(0.6 + i / 5.0)
                                        }),
                                     doubleDownIconDisappear);

                                // Once the icon has appeared the label shows 1 × the coin
                                // multiplier: "+2" on a win, "+0" on a loss. The icon is placed
                                // again because the label width may have changed.
                                doubleDownIconAppear.Complete += (s, e) =>
                                {
                                    coinLabel.BodyText = "+" + ((int)(1 * this._coinMultiplier)).ToUIString() + "   ";
                                    bg.RelativePositionInVixels = new Vector2(coinLabel.WidthInVixels - bg.WidthInVixels - 9, -1 + (coinLabel.HeightInVixels / 2 - bg.HeightInVixels / 2));
                                };
                                // The icon is dropped from the visual tree as soon as its fade
                                // ends.
                                doubleDownIconFade.Complete += (s, e) => doubleDownIcon.RemoveFromVisualTree();
                                doubleDownAnimation.Start();
                            }

                            // maxY tracks the lowest label bottom and becomes the grid height.
                            maxY = Math.Max(maxY, coinLabel.RelativePositionInVixels.Y + coinLabel.HeightInVixels);
                            col++;
                            currentX += coinLabel.WidthInVixels + 50;
                            // Wraps to a new row after every fourth label, 50 vixels below.
                            if (col % 4 == 0)
                            {
                                startingY += coinLabel.HeightInVixels + 50;
                                currentX = 0;
                            }
                            // The label's position was fixed before the wrap, so the container
                            // width grows to the rightmost label edge seen so far.
                            var newWidth = Math.Max(0f, coinLabel.RelativePositionInVixels.X + coinLabel.WidthInVixels);
                            if (awardsContainer.WidthInVixels < newWidth)
                            {
                                awardsContainer.WidthInVixels = newWidth;
                            }
                        }

                        // Sizes the grid to its labels and centres it horizontally; the cursor
                        // moves to the grid's bottom.
                        awardsContainer.HeightInVixels = maxY;
                        awardsContainer.RelativePositionInVixels = new Vector2(_container.WidthInVixels / 2 - awardsContainer.WidthInVixels / 2, awardsContainer.RelativePositionInVixels.Y);
                        currentHeightPosition = maxY + awardsContainer.RelativePositionInVixels.Y;

                        // XP labels come next when any were earned; otherwise the popup closes, as
                        // no unlocks exist without XP.
                        continueButton.Clicked += (s, e) => this.AnimateToStage(_xpToAward.Count > 0 ? Stage.Experience : Stage.Close);
                        break;
                    }
                case Stage.Experience:
                    {
                        // Fixed layout for the experience stage: the ribbon sits at 144 below the
                        // title, and the level and progress widgets use set positions next to it.
                        currentHeightPosition = 144;

                        this._ribbonBack = new SpriteControl(this._parentScreen, this._container, SpriteSheet.GetSheet("Barracks").GetSprite("RibbonBack"))
                        {
                            RelativePositionInVixels = new Vector2(37, currentHeightPosition)
                        };
                        new ControlPositionAnimation(this._ribbonBack, TimeSpan.FromSeconds(0.8), new Vector2(-400, -400), new Vector2(0, 0))
                               {
                                   EaseFunction = EaseFunction.Back,
                                   Delay = TimeSpan.FromSeconds(0.1)
                               }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._ribbonBack, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._ribbonBack)));

                        currentHeightPosition = 194;

                        this._ribbonContainer = new SpriteControl(this._parentScreen, this._container, SpriteSheet.GetSheet("Barracks").GetSprite("RibbonContainer"))
                        {
                            RelativePositionInVixels = new Vector2(191, currentHeightPosition)
                        };
                        new ControlScaleAnimation(this._ribbonContainer, TimeSpan.FromSeconds(0.6), 0.1f, 1f){Delay = TimeSpan.FromSeconds(0.3f)}.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._ribbonContainer, TimeSpan.FromSeconds(0.2), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._ribbonContainer)));


                        this._ribbonFront = new SpriteControl(this._parentScreen, this._container, SpriteSheet.GetSheet("Barracks").GetSprite("RibbonFront"));
                        // The front ribbon is centred over the back ribbon by splitting the size
                        // difference in half on each axis.
                        this._ribbonFront.RelativePositionInVixels = _ribbonBack.RelativePositionInVixels+(new Vector2(_ribbonBack.WidthInVixels, _ribbonBack.HeightInVixels)-new Vector2(_ribbonFront.WidthInVixels, _ribbonFront.HeightInVixels))/2;
                        new ControlPositionAnimation(this._ribbonFront, TimeSpan.FromSeconds(0.8), new Vector2(-400, -400), new Vector2(0, 0))
                               {
                                   EaseFunction = EaseFunction.Back,
                                   Delay = TimeSpan.FromSeconds(0.2)
                               }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._ribbonFront, TimeSpan.FromSeconds(0.2), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._ribbonFront)));


                        // "LEVEL" is measured so it can be centred on x = 225.
                        var textSize = GameOptionHelpers.MeasureStringInVixels(
                                        FontManager.Instance.GetFont(FontSize.Small), "LEVEL", this.ResolutionProvider);

                        currentHeightPosition = 275;
                        var levelLabel = new TextBlock(this._parentScreen, this._container, "LEVEL", FontSize.Small,
                                                       UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(225 - textSize.X / 2, currentHeightPosition)
                        };
                        new ControlPositionAnimation(levelLabel, TimeSpan.FromSeconds(0.7),
                                                     new Vector2(-400, -400), new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.5)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(levelLabel, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(levelLabel)));

                        // Shows the starting level; Update changes the text and centres it again
                        // on x = 227 at each level-up.
                        var level = _currentLevel.ToString(CultureInfo.CurrentCulture);
                        textSize = GameOptionHelpers.MeasureStringInVixels(
                                        FontManager.Instance.GetFont(FontSize.Large), level, this.ResolutionProvider);
                        currentHeightPosition = 315;
                        this._levelTextBlock = new TextBlock(_parentScreen, _container, level, FontSize.Large,
                                                       UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(227 - textSize.X / 2, currentHeightPosition)
                        };

                        new ControlPositionAnimation(this._levelTextBlock, TimeSpan.FromSeconds(1.1),
                                                     new Vector2(-400, -400), new Vector2(0, 0))
                        {
                            EaseFunction = EaseFunction.Exponential,
                            Delay = TimeSpan.FromSeconds(0.3)
                        }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._levelTextBlock, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._levelTextBlock)));

                        // Empty until Update writes either the XP still needed or "MAX LEVEL".
                        this._progressTextBlock = new TextBlock(_parentScreen, _container, String.Empty, FontSize.Small,
                                                   UIConstants.TextColor)
                        {
                            RelativePositionInVixels = new Vector2(410, 264)
                        };
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._progressTextBlock, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._progressTextBlock)));

                        this._progress = new SpriteControl(this._parentScreen, this._container, SpriteSheet.GetSheet("Barracks").GetSprite("ExperienceBar"))
                                             {
                                                 RelativePositionInVixels = new Vector2(410, 313)
                                             };
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._progress, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._progress)));
                        // Coloured fill with a clip width of 0, kept hidden until Update's first
                        // animation frame; Update widens the clip as XP rises.
                        this._progressFill = new SpriteControl(this._parentScreen, this._container,
                                                   SpriteSheet.GetSheet("Barracks").GetSprite("ExperienceBarFill"))
                                                   {
                                                       RelativePositionInVixels = new Vector2(410, 313), 
                                                       Clip =new Rectangle(0, 0, 0, (int)ResolutionProvider.VixelToPixel(this._progress.HeightInVixels)),
                                                       IsVisible = false
                                                   };
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._progressFill, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._progressFill)));

                        // Grey copy of the fill, a child of the coloured fill, showing progress
                        // before the awards; Update hides it at the first level-up, since it no
                        // longer matches the bar.
                        this._progressOriginalFill = new SpriteControl(this._parentScreen, this._progressFill,
                                                   SpriteSheet.GetSheet("Barracks").GetSprite("ExperienceBarFill"))
                                                   {
                                                       IsVisible=false,
                                                       Color = new Color(200, 200, 200),
                                                   };
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(this._progressOriginalFill, TimeSpan.FromSeconds(0.3), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(this._progressOriginalFill)));


                        // Clips the grey fill to the fraction of the current level already done.
                        // For example, thresholds of 1000 and 1500 with 1250 XP give 250 / 500 =
                        // 0.5 of the bar's width in pixels. At the maximum level no clip is set
                        // here.
                        if (_currentLevel != LevelInfo.MaxLevel)
                        {
                            this._progressOriginalFill.Clip = new Rectangle(0, 0, (int)(((float)this._currentXp - LevelInfo.GetXpForLevel(_currentLevel)) / 
                             (LevelInfo.GetXpForLevel(_currentLevel + 1) - LevelInfo.GetXpForLevel(_currentLevel)) * ResolutionProvider.VixelToPixel(this._progress.WidthInVixels)), this._progressFill.Clip.Value.Height);

                        }

                        // Award labels go below the ribbon, 76 in, placed in the container's own
                        // space once the cursors are reset.
                        var currentX = 76f;
                        var startingY =this._ribbonBack.RelativePositionInVixels.Y + this._ribbonBack.HeightInVixels + 15f;
                        var maxY = 0f;
                        var maxX = 0f;
                        var col = 0;

                        var xPAwardsContainer = new Control(this._parentScreen, this._container);
                        xPAwardsContainer.RelativePositionInVixels = new Vector2(currentX, startingY);
                        var xpAwardsContainer = xPAwardsContainer;
                        currentX = 0;
                        startingY = 0;
                        // One entry per XP label in the order the dictionary gives its keys.
                        var sortedAwards = this._xpToAward.Keys.ToList();
                        foreach (var award in sortedAwards)
                        {
                                // Each award is a name with a "+N XP" box under it; both fly in
                                // after 0.2 + col/5 seconds, so the third award (col = 2) starts
                                // at 0.6 seconds.
                                var awardName = new TextBlock(this._parentScreen, xpAwardsContainer, award.ToUpper(), FontSize.Small, UIConstants.TextColor)
                                {
                                    RelativePositionInVixels = new Vector2(currentX, startingY),
                                };
                                new ControlPositionAnimation(awardName, TimeSpan.FromSeconds(0.4),
                                                             new Vector2(-ResolutionProvider.SizeInVixels.X * 2, -400), new Vector2(0, 0))
                                {
                                    EaseFunction = EaseFunction.Exponential,
                                    Delay = TimeSpan.FromSeconds(0.2 + col / 5.0)
                                }.Start();
                                this._hideAnimations.Add(new SequentialAnimations(
                                                             new ControlPositionAnimation(awardName, 
                                                             TimeSpan.FromSeconds(0.2+ col /20.0), Vector2.Zero, new Vector2(550, -550)),
                                                             new RemoveControlAnimation(awardName)));
                                // Moves down past the name so the amount box sits right under it.
                                startingY += awardName.HeightInVixels;
                                var xpLabel = new StyledTextBlock(this._parentScreen, xpAwardsContainer, "+" + this._xpToAward[award].ToUIString() + " XP", string.Empty, true)
                                {
                                    RelativePositionInVixels = new Vector2(currentX, startingY),
                                };
                                new ControlPositionAnimation(xpLabel, TimeSpan.FromSeconds(0.4),
                                                             new Vector2(-ResolutionProvider.SizeInVixels.X * 2, -400), new Vector2(0, 0))
                                {
                                    EaseFunction = EaseFunction.Exponential,
                                    Delay = TimeSpan.FromSeconds(0.2 + col / 5.0)
                                }.Start();
                                this._hideAnimations.Add(new SequentialAnimations(
                                                             new ControlPositionAnimation(xpLabel, 
                                                             TimeSpan.FromSeconds(0.2+ col /20.0), Vector2.Zero, new Vector2(550, -550)),
                                                             new RemoveControlAnimation(xpLabel)));
                                // When a multiplier applies, the perk and/or boost icons pop over
                                // the amount once it has landed, then the amount changes to its
                                // multiplied value and the icons fade out.
                                if (this._hasDoubleDown||this._hasXpBoost)
                                {
                                    SpriteControl doubleDownIcon=null;
                                    SpriteControl xpBoostIcon = null;
                                    var gains =new List<IAnimation>();
                                    var animDisappear = new List<IAnimation>();
                                    if (this._hasDoubleDown)
                                    {
                                        doubleDownIcon = new SpriteControl(Screen, xpLabel, PerkUiInfo.GetPerkUiInfo(PassivePerk.DoubleDown).Sprite)
                                        {
                                            Scale = 0
                                        };
                                        doubleDownIcon.RelativePositionInVixels = new Vector2(doubleDownIcon.Parent.WidthInVixels / 2 - doubleDownIcon.WidthInVixels / 2, 65 + doubleDownIcon.Parent.HeightInVixels / 2 - doubleDownIcon.HeightInVixels);
                                        gains.Add(new ControlOpacityAnimation(doubleDownIcon, TimeSpan.FromSeconds(1), 0, 1)
                                        {
                                            EaseFunction = EaseFunction.Elastic,
                                            Delay = TimeSpan.FromSeconds(0.6 + col / 5.0)
                                        });
                                        gains.Add(new ControlScaleAnimation(doubleDownIcon, TimeSpan.FromSeconds(1), 0.1f, 0.8f)
                                                      {
                                                          EaseFunction = EaseFunction.Elastic,
                                                          Delay = TimeSpan.FromSeconds(0.6 + col / 5.0)
                                                      });
                                        animDisappear.Add(new ControlOpacityAnimation(doubleDownIcon, TimeSpan.FromSeconds(0.5), 1, 0));
                                        animDisappear.Add(new ControlScaleAnimation(doubleDownIcon, TimeSpan.FromSeconds(0.5), 1, 0));
                                    }

                                    if (this._hasXpBoost)
                                    {
                                        xpBoostIcon = new SpriteControl(Screen, xpLabel, PurchasableUiInfo.GetInfo(Purchasable.EarnXpFaster).Sprite)
                                        {
                                            Scale = 0
                                        };
                                        xpBoostIcon.RelativePositionInVixels = new Vector2(xpBoostIcon.Parent.WidthInVixels / 2 - xpBoostIcon.WidthInVixels / 2, 65 + xpBoostIcon.Parent.HeightInVixels / 2 - xpBoostIcon.HeightInVixels);
                                        gains.Add(new ControlOpacityAnimation(xpBoostIcon, TimeSpan.FromSeconds(1), 0, 1)
                                        {
                                            EaseFunction = EaseFunction.Elastic,
                                            Delay = TimeSpan.FromSeconds(0.6 + col / 5.0)
                                        });
                                        gains.Add(new ControlScaleAnimation(xpBoostIcon, TimeSpan.FromSeconds(1), 0.1f, 0.7f)
                                                      {
                                                          EaseFunction = EaseFunction.Elastic,
                                                          Delay = TimeSpan.FromSeconds(0.6 + col / 5.0)
                                                      });
                                        animDisappear.Add(new ControlOpacityAnimation(xpBoostIcon, TimeSpan.FromSeconds(0.5), 1, 0));
                                        animDisappear.Add(new ControlScaleAnimation(xpBoostIcon, TimeSpan.FromSeconds(0.5), 1, 0));
                                    }

                                    // With both icons they are pulled apart: the boost icon to the
                                    // left edge and the DoubleDown icon past the right edge, so
                                    // they do not overlap.
                                    if (this._hasXpBoost && this._hasDoubleDown)
                                    {
                                        xpBoostIcon.RelativePositionInVixels = new Vector2(-5, xpBoostIcon.RelativePositionInVixels.Y);
                                        doubleDownIcon.RelativePositionInVixels = new Vector2(10+doubleDownIcon.Parent.WidthInVixels - doubleDownIcon.WidthInVixels, doubleDownIcon.RelativePositionInVixels.Y);
                                    }

                                    var doubleDownAnimation = new AnimationGroup(gains.ToArray());
                                    var disappearDoubleAnimation = new AnimationGroup(animDisappear.ToArray());
                                    
                                    // Shows this award times the XP multiplier, truncated: 40 XP
                                    // with multiplier 3 reads "+120 XP".
                                    doubleDownAnimation.Complete += (s, e) => xpLabel.BodyText = "+" + ((int)(_xpToAward[award] * this._xpMultipler)).ToUIString() + " XP";
                                    // Only the icons that were created are removed.
                                    disappearDoubleAnimation.Complete += (s, e) =>
                                        {
                                            if (doubleDownIcon!=null)
                                            {
                                                doubleDownIcon.RemoveFromVisualTree();
                                            }
                                            if (xpBoostIcon!=null)
                                            {
                                                xpBoostIcon.RemoveFromVisualTree();
                                            }
                                        };
                                    new SequentialAnimations(doubleDownAnimation, disappearDoubleAnimation).Start();
                                }
                                // maxY gives the grid height and maxX the widest label so far,
                                // which sets where the second column starts.
                                maxY = (float)Math.Max(maxY, xpLabel.RelativePositionInVixels.Y + xpLabel.HeightInVixels);
                                maxX = (float)Math.Max(maxX, Math.Max(awardName.WidthInVixels, xpLabel.WidthInVixels));
                                col++;

                                startingY += xpLabel.HeightInVixels + 30;
                                // Starts a second column once half the awards, rounded up, are
                                // placed. With 3 awards the first 2 go left and the third right;
                                // with 1 award the move happens but nothing follows.
                                if (col == Math.Ceiling(sortedAwards.Count / 2f))
                                {
                                    startingY = 0;
                                    currentX += maxX + 50;
                                }
                                // The container widens to the right edge of whichever of the two
                                // labels reaches further.
                                var newWidth = (float)Math.Max(awardName.RelativePositionInVixels.X + awardName.WidthInVixels, xpLabel.RelativePositionInVixels.X + xpLabel.WidthInVixels);
                                if (xpAwardsContainer.WidthInVixels < newWidth)
                                {
                                    xpAwardsContainer.WidthInVixels = newWidth;
                                }
                        }

                        // Sizes the grid to its labels and centres it; the cursor moves to its
                        // bottom.
                        xpAwardsContainer.HeightInVixels = maxY;
                        xpAwardsContainer.RelativePositionInVixels = new Vector2(_container.WidthInVixels / 2 - xpAwardsContainer.WidthInVixels / 2, xpAwardsContainer.RelativePositionInVixels.Y);
                        currentHeightPosition = maxY + xpAwardsContainer.RelativePositionInVixels.Y;

                        continueButton.Clicked += (s, e) =>
                           {
                               // Ends the looping XP sound if the fill is still running when the
                               // player moves on.
                               if (this._earnXpSoundEffect != null)
                               {
                                   this._earnXpSoundEffect.Stop();
                                   this._earnXpSoundEffect.Dispose();
                                   this._earnXpSoundEffect = null;
                               }
                               // Goes to the unlocks when the level gain produced any, otherwise
                               // closes.
                               this.AnimateToStage(_unlocks.Count > 0 ? Stage.Unlocks : Stage.Close);
                           };
                        break;
                    }
                case Stage.Unlocks:
                    {
                        SoundManager.Instance.PlayEffect("UnlockItem");
                        // Takes the next unlock from the front of the list; each press of continue
                        // comes back to this stage until the list is empty.
                        var perk = _unlocks[0];
                        _unlocks.RemoveAt(0);
                        var spriteSized = new SpriteControl(this._parentScreen, this._container, perk.LargeSprite)
                        {
                            RelativePositionInVixels = new Vector2(66, currentHeightPosition)
                        };

                        new ControlPositionAnimation(spriteSized, TimeSpan.FromSeconds(0.2), new Vector2(-400, -400), new Vector2(0, 0))
                               {
                                   EaseFunction = EaseFunction.Back,
                                   Delay = TimeSpan.FromSeconds(0.1)
                               }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(spriteSized, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(spriteSized)));

                        // Text column to the right of the large sprite with a 20-vixel gap, filled
                        // top to bottom by titleHeightDiff.
                        var textContainer = new Control(this._parentScreen, this._container)
                        {
                            RelativePositionInVixels = new Vector2(spriteSized.RelativePositionInVixels.X + spriteSized.WidthInVixels + 20, currentHeightPosition)
                        };


                        var titleHeightDiff = 0f;

                        var unlockTitle = new TextBlock(this._parentScreen, textContainer, perk.Name.ToUpper(), FontSize.Medium, UIConstants.TextColor)
                        { RelativePositionInVixels = new Vector2(0, titleHeightDiff) };
                        new ControlPositionAnimation(unlockTitle, TimeSpan.FromSeconds(0.3), new Vector2(-400, -400), new Vector2(0, 0))
                               {
                                   EaseFunction = EaseFunction.Back,
                                   Delay = TimeSpan.FromSeconds(0.1)
                               }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(unlockTitle, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(unlockTitle)));


                        titleHeightDiff += unlockTitle.HeightInVixels + 5;

                        // Kind of unlock; "?" stays for any type not listed.
                        var type = "?";
                        switch(perk.Type)
                        {
                            case PerkType.Active:
                                type = "ACTIVE PERK";
                                break;
                            case PerkType.Passive:
                                type = "PASSIVE PERK";
                                break;
                            case PerkType.Hero:
                                type = "HERO";
                                break;
                            case PerkType.Unit:
                                type = "UNIT";
                                break;
                        }

                        var unlockType = new TextBlock(this._parentScreen, textContainer, type, FontSize.Small, UIConstants.TextColor)
                        { RelativePositionInVixels = new Vector2(0 , titleHeightDiff) };
                        new ControlPositionAnimation(unlockType, TimeSpan.FromSeconds(0.4), new Vector2(-400, -400), new Vector2(0, 0))
                               {
                                   EaseFunction = EaseFunction.Back,
                                   Delay = TimeSpan.FromSeconds(0.1)
                               }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(unlockType, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(unlockType)));
                        titleHeightDiff += unlockType.HeightInVixels + 30;

                        // Description wrapped to 550 vixels, converted to pixels for the wrap.
                        var unlockDescription = new TextBlock(this._parentScreen, textContainer, GameOptionHelpers.WrapText(perk.Description, FontSize.Small, ResolutionProvider.VixelToPixel(550)),
                            FontSize.Small, UIConstants.TextColor)
                            {
                                RelativePositionInVixels = new Vector2(0, titleHeightDiff),
                            };
                        new ControlPositionAnimation(unlockDescription, TimeSpan.FromSeconds(0.5), new Vector2(-400, -400), new Vector2(0, 0))
                               {
                                   EaseFunction = EaseFunction.Back,
                                   Delay = TimeSpan.FromSeconds(0.1)
                               }.Start();
                        this._hideAnimations.Add(new SequentialAnimations(
                            new ControlPositionAnimation(unlockDescription, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                            new RemoveControlAnimation(unlockDescription)));

                        // Text taller than the sprite is top-aligned with it; shorter text is
                        // centred vertically on it.
                        textContainer.HeightInVixels = titleHeightDiff + unlockDescription.HeightInVixels;
                        if (textContainer.HeightInVixels > spriteSized.HeightInVixels)
                        {
                            textContainer.RelativePositionInVixels = new Vector2(textContainer.RelativePositionInVixels.X, spriteSized.RelativePositionInVixels.Y);
                        }
                        else
                        {
                            textContainer.RelativePositionInVixels = new Vector2(textContainer.RelativePositionInVixels.X, spriteSized.RelativePositionInVixels.Y + (spriteSized.HeightInVixels / 2 - textContainer.HeightInVixels / 2));
                        }
                        // The cursor moves to the lower of the sprite's and the text's bottoms.
                        currentHeightPosition = Math.Max(spriteSized.RelativePositionInVixels.Y + spriteSized.HeightInVixels, textContainer.RelativePositionInVixels.Y + textContainer.HeightInVixels);
                        continueButton.Clicked += (s, e) => this.AnimateToStage(_unlocks.Count > 0 ? Stage.Unlocks : Stage.Close);
                        break;
                    }
            }
            // Continue button goes 60 below the content, centred, and flies in over 0.6 seconds.
            currentHeightPosition += 60;
            continueButton.RelativePositionInVixels = new Vector2(
                _container.WidthInVixels / 2 - continueButton.WidthInVixels / 2,
                currentHeightPosition);
            new ControlPositionAnimation(continueButton, TimeSpan.FromSeconds(0.6), new Vector2(-150, -150)
            , Vector2.Zero).Start();
            this._hideAnimations.Add(new SequentialAnimations(
                new ControlPositionAnimation(continueButton, TimeSpan.FromSeconds(0.1), Vector2.Zero, new Vector2(550, -550)),
                new RemoveControlAnimation(continueButton)));

            // Container height becomes the button's bottom plus 90 and animates there from its
            // current height over 0.5 seconds.
            currentHeightPosition += continueButton.HeightInVixels + 90;
            var newBounds = new ControlSizeAnimaion(this._container, TimeSpan.FromSeconds(0.5),
                                                    new Vector2(this._container.WidthInVixels,
                                                                this._container.HeightInVixels),new Vector2(this._container.WidthInVixels, currentHeightPosition));
            newBounds.EaseFunction = EaseFunction.SmoothStep;
            newBounds.Start();
            // Set last, so Update keeps running the previous stage's per-frame logic during the
            // exit phase and switches only once the new stage is built.
            this._stage=stage;
        }

        /// <summary>
        /// Shows the given coin count and resizes around it. The value also goes into the text's
        /// Tag, which Update reads as the number currently shown.
        /// </summary>
        private void UpdateCoinTotal(int coinTotal)
        {
            this._coinTotalText.Text = coinTotal.ToUIString();
            this._coinTotalText.Tag = coinTotal;
            // Counter box width is the text's left offset plus its width plus 5 vixels.
            this._coinTotalContainer.WidthInVixels = this._coinTotalText.RelativePositionInVixels.X + this._coinTotalText.WidthInVixels + 5;
           // The add-coins button sits 10 to the right of the counter box and is centred
           // vertically on it.
           this._addCoinsButton.RelativePositionInVixels = new Vector2(this._coinTotalContainer.RelativePositionInVixels.X + this._coinTotalContainer.WidthInVixels + 10,
                                                       this._coinTotalContainer.RelativePositionInVixels.Y - (this._addCoinsButton.HeightInVixels - this._coinTotalContainer.HeightInVixels) / 2);
        }

        /// <summary>
        /// Restores every sibling to the enabled state saved in the constructor, then hands off to
        /// the Closed handlers if any exist, else removes the popup.
        /// </summary>
        public virtual void Close()
        {
            foreach (var control in this._siblingControlEnabledState.Keys)
            {
                control.IsEnabled = this._siblingControlEnabledState[control];
            }

            if (this.Closed != null)
            {
                this.Closed(this, new EventArgs());
            }
            else
            {
                this.RemoveFromVisualTree();
            }
        }

        /// <summary>
        /// Per-frame work for the current stage: the gold stage counts the balance up, and the
        /// experience stage waits, then fills the XP bar through levels with sound and stars. The
        /// ribbons pulse throughout.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            switch (this._stage)
            {
                case Stage.Score:
                   break;

                case Stage.Gold:
                    // Counts up only while the number shown is below the balance plus the
                    // multiplied award.
                    if (Convert.ToInt32(this._coinTotalText.Tag) < this._coinTotal + this._coinsToAward*this._coinMultiplier)
                    {
                        // The whole award is added in about 1.2 seconds: 10 coins at multiplier 2
                        // give 20 / 1.2 ≈ 16.7 coins a second.
                        var coinRate = (float)(this._coinsToAward * this._coinMultiplier) / 1.2f;
                        this._currentCoins += coinRate * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        this._currentCoins = Math.Min(this._currentCoins, this._coinTotal + this._coinsToAward * this._coinMultiplier);
                        // The text is only refreshed when the integer part grows, so frames that
                        // add less than one coin change nothing.
                        if ((int)this._currentCoins > Convert.ToInt32(this._coinTotalText.Tag))
                        {
                            this.UpdateCoinTotal((int)this._currentCoins);
                        }
                    }
                    // If the manager's balance moves above the count-up target, the shown total
                    // jumps to the new balance and that becomes the new start.
                    if (this._coinTotal != EarnableManager.Instance.Coins &&
                        EarnableManager.Instance.Coins > this._coinTotal + this._coinsToAward * this._coinMultiplier)
                    {
                        this._coinTotal = EarnableManager.Instance.Coins;
                        this.UpdateCoinTotal(this._coinTotal);
                    }
                    break;

                case Stage.Experience:
                	{
                		// Counts the start delay down on every frame of this stage.
                		this._animationDelay -= TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds);
                		switch (this._animationState)
                		{
                			// State 0 waits out the delay, state 1 fills the bar, and state 2 does
                			// nothing.
                			case 0:
                				if (this._animationDelay <= TimeSpan.Zero)
                				{
                					this._animationState++;
                				}
                				break;

                			case 1:
                				// The hidden fill marks the first frame of state 1: stars start
                				// for 3 seconds, both fills appear and the looping XP sound
                				// starts.
                				if (!this._progressFill.IsVisible)
                				{
                					this._starEffect = new StarParticleEffect(_progressFill, true, 0.6f)
                					            {
                					                Duration = TimeSpan.FromSeconds(3)
                					            };
                					this._starEffect.Start();
                					this._progressOriginalFill.IsVisible = true;
                					this._progressFill.IsVisible = true;
                					this._earnXpSoundEffect = SoundManager.Instance.GetSoundEffectInstance("EarnXp");
                					if (this._earnXpSoundEffect != null)
                					{
                						this._earnXpSoundEffect.IsLooped = true;
                						// Hitting the platform's sound instance limit is ignored,
                						// so the fill goes on without sound.
                						try
                						{
                							this._earnXpSoundEffect.Play();
                						}
                						catch (InstancePlayLimitException)
                						{
                						}
                					}
                				}

                				// Runs while XP is still rising, and once more on the first pass
                				// so the text and clip are set even with no gain.
                				if (this._currentXp < this._endingXp || !this._hasInitializedXpUi)
                				{
                					this._hasInitializedXpUi = true;
                					// Rate is half the total gain per second, so the bar takes
                					// about 2 seconds: 600 XP moves at 300 a second.
                					var xpRage = (this._endingXp - this._startingXp) / 2f;

                					this._currentXp += xpRage * (float)gameTime.ElapsedGameTime.TotalSeconds;
                					this._currentXp = Math.Min(this._currentXp, this._endingXp);
                					if (this._earnXpSoundEffect != null)
                					{
                						// Pitch goes from −0.8 at the start to 0.2 at the end as
                						// the fraction gained goes from 0 to 1.
                						this._earnXpSoundEffect.Pitch = ((this._currentXp - this._startingXp) / (this._endingXp - this._startingXp) - 0.8f);
                					}
                					// Crossing the next level's threshold raises the level by one
                					// per frame, plays the level-up sound, hides the grey starting
                					// fill and bumps the level number.
                					if (this._currentXp >= LevelInfo.GetXpForLevel(Math.Min(_currentLevel + 1, LevelInfo.MaxLevel)) && this._currentLevel < LevelInfo.MaxLevel)
                					{
                						SoundManager.Instance.PlayEffect("LevelUp");
                						this._currentLevel++;
                						this._levelTextBlock.Text = _currentLevel.ToString(CultureInfo.CurrentCulture);
                						this._progressOriginalFill.IsVisible = false;
                						var textSize = GameOptionHelpers.MeasureStringInVixels(
                						                FontManager.Instance.GetFont(FontSize.Large), this._levelTextBlock.Text, this.ResolutionProvider);
                						this._levelTextBlock.RelativePositionInVixels = new Vector2(227 - textSize.X / 2, this._levelTextBlock.RelativePositionInVixels.Y);
                						new ControlPositionAnimation(_levelTextBlock, TimeSpan.FromSeconds(0.5),
                						                             new Vector2(-100, -100), new Vector2(0, 0)).Start();
                					}
                					// At the maximum level the bar and sound stop and the text
                					// reads "MAX LEVEL".
                					if (this._currentLevel >= LevelInfo.MaxLevel)
                					{
                						this._progressTextBlock.Text = "MAX LEVEL";
                						this._progressFill.IsVisible = false;
                						if (this._earnXpSoundEffect != null)
                						{
                							this._earnXpSoundEffect.Stop();
                							this._earnXpSoundEffect.Dispose();
                							this._earnXpSoundEffect = null;
                						}
                						this._starEffect.Stop();
                					}
                					else
                					{
                						// XP still needed for the next level, truncated; the
                						// fill's clip is set to the fraction done in the current
                						// level, as in the stage setup.
                						var currentXpRequired = (int)(LevelInfo.GetXpForLevel(_currentLevel + 1) - this._currentXp);
                						this._progressTextBlock.Text = string.Format(currentXpRequired.ToUIString() + " XP UNTIL LEVEL " + (this._currentLevel + 1), new object[0]);
                						_progressFill.Clip = new Rectangle(0, 0, (int)(((float)this._currentXp - LevelInfo.GetXpForLevel(_currentLevel)) /
                                                         (LevelInfo.GetXpForLevel(_currentLevel + 1) - LevelInfo.GetXpForLevel(_currentLevel)) * ResolutionProvider.VixelToPixel(this._progress.WidthInVixels)), this._progressFill.Clip.Value.Height);
                						// Moves the stars sideways so they stay at the fill's
                						// right end.
                						this._starEffect.Offset = new Vector2((float)(20 + -this._progress.WidthInVixels / 2 + this.ResolutionProvider.PixelToVixel(_progressFill.Clip.Value.Width)), 0);
                					}
                				}
                				else
                				{
                					// Target reached: the sound and stars stop and the state moves
                					// to 2.
                					if (this._earnXpSoundEffect != null)
                					{
                						this._earnXpSoundEffect.Stop();
                						this._earnXpSoundEffect.Dispose();
                						this._earnXpSoundEffect = null;
                					}
                					this._starEffect.Stop();
                					this._animationState++;
                				}
                				break;
                		}
                		// Both ribbons pulse between 98% and 100% scale, with |sin| of total game
                		// time repeating about every 3.14 seconds.
                		this._ribbonBack.Scale = MathHelper.SmoothStep(0.98f, 1, (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds)));
                		this._ribbonFront.Scale = MathHelper.SmoothStep(0.98f, 1, (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds)));
                		break;
                	}
                default:
                    break;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// A still-playing XP sound is faded out through the SoundManager when the popup leaves the
        /// visual tree.
        /// </summary>
        protected override void OnRemovedFromVisualTree()
        {
            base.OnRemovedFromVisualTree();

            if (this._earnXpSoundEffect != null && this._earnXpSoundEffect.State == SoundState.Playing)
            {
                SoundManager.Instance.FadeOut(this._earnXpSoundEffect);
            }
        }
        #endregion

        #region Nested Classes

        /// <summary>
        /// Per-stage data for AnimateToStage; currently only the title.
        /// </summary>
        private class StageInfo
        {
            public string Title;
        }

        /// <summary>
        /// Declared in display order; Close is not drawn but tells AnimateToStage to end the popup.
        /// </summary>
        private enum Stage
        {
            Score,
            Gold,
            Experience,
            Unlocks,
            Rematch,
            Close
        }

        #endregion

        #region Fields

        /// <summary>
        /// Container for every stage's widgets; stays in place between stages, and only its height
        /// is animated.
        /// </summary>
        protected readonly NineGrid _container;

        private StarParticleEffect _starEffect;
        private SoundEffectInstance _earnXpSoundEffect;
        /// <summary>
        /// Exit animations queued by the current stage and played at the next AnimateToStage call;
        /// every widget a stage adds must queue one here.
        /// </summary>
        private List<IAnimation> _hideAnimations;
        /// <summary>
        /// Enabled state of each sibling before the popup opened, restored by Close.
        /// </summary>
        private readonly Dictionary<Control, bool> _siblingControlEnabledState;
        /// <summary>
        /// Items unlocked by the level gain, in level order; the unlocks stage removes one from the
        /// front each visit.
        /// </summary>
        private List<PerkUiInfo> _unlocks;
        /// <summary>
        /// Raw XP per label, before the multiplier; an empty map skips the experience stage.
        /// </summary>
        private Dictionary<string, int>  _xpToAward;
        /// <summary>
        /// Raw coin count, one "+1" label each; 0 skips the gold stage.
        /// </summary>
        private int _coinsToAward;
        private SpriteControl _ribbonBack;
        private SpriteControl _ribbonFront;
        private SpriteControl _ribbonContainer;
        private SpriteControl _progressFill;
        private SpriteControl _progress;
        /// <summary>
        /// Grey fill showing progress before the awards; a child of _progressFill.
        /// </summary>
        private SpriteControl _progressOriginalFill;
        private TextBlock _progressTextBlock;
        /// <summary>
        /// Experience animation state: 0 waiting, 1 filling, 2 done.
        /// </summary>
        private int _animationState;
        /// <summary>
        /// Stage whose per-frame logic Update runs; set at the end of AnimateToStage.
        /// </summary>
        private Stage _stage;
        private RatingControl _ratingControl;

        #endregion
    }
}

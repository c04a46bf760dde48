/*
 * Builds the top-level menu: an animated title, three stacked board buttons, a settings button, a
 * logo that opens credits and, sometimes, an in-game house ad, each sliding in after its own
 * delay. Most buttons push their target screen onto the shared MenuBackgroundScreen. Play may
 * instead add the tutorial straight to the ScreenManager. Ads are shared state across the
 * constructor, OnScreenShown and Update. A house ad chosen at construction stops the platform ad
 * from being created, and both are removed once the ad-removal durable is owned. OnScreenShown
 * arms a one-shot review check that the next Update runs.
 */
using System;
using Microsoft.Xna.Framework;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Controls;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus.Store;
using Tanks2WP8.Menus.WhatsNew;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using Tanks2WP8.Stats;
using Tanks2WP8.Tutorial;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using MelneLor.Sounds;
using Tanks2Engine.Earnables;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Menus
{
    public class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Platform ad. It is created in OnScreenShown and removed when the screen is left or ads
        /// are bought, so it exists only while this menu is the current one.
        /// </summary>
        private IPlatformAdControl _adControl;
        /// <summary>
        /// Fixed for the screen's lifetime. When true, OnScreenShown never creates a platform ad,
        /// so the house ad and the platform ad are not shown together.
        /// </summary>
        private readonly bool _usingHouseAd;
        private SpriteControl _houseAd;
        /// <summary>
        /// One-shot flag. OnScreenShown sets it and the next Update clears it, so the review check
        /// runs once per showing rather than every frame.
        /// </summary>
        private bool _checkUpsellReview;

        public MainMenuScreen(MenuBackgroundScreen backgroundScreen)
            : base(backgroundScreen)
        {
            EnabledGestures = GestureType.Flick | GestureType.Tap | GestureType.FreeDrag;

            var size = ResolutionProvider.SizeInVixels;
            var sheet = SpriteSheet.GetSheet("Menus");

            var title = new SpriteControl(this, RootControl, sheet.GetSprite("PrimaryMenuTitle"));
            // Centred horizontally, 250 vixels from the top.
            title.RelativePositionInVixels = new Vector2((size.X - title.WidthInVixels) / 2, 250);
            // Offsets are relative to the laid-out position. The title starts 500 vixels above it
            // and falls into place while scaling from 0.2 to full size, both over 1.4 s after a
            // 0.6 s delay.
            var fallInAnimation = new ControlPositionAnimation(title, TimeSpan.FromSeconds(1.4), new Vector2(0, -500), Vector2.Zero);
            fallInAnimation.Delay = TimeSpan.FromSeconds(0.6);
            fallInAnimation.EaseFunction = EaseFunction.Exponential;
            fallInAnimation.Start();
            var squishInAnimation = new ControlScaleAnimation(title, TimeSpan.FromSeconds(1.4), 0.2f, 1);
            squishInAnimation.Delay = TimeSpan.FromSeconds(0.6);
            squishInAnimation.EaseFunction = EaseFunction.Exponential;
            squishInAnimation.Start();

            // Running layout cursor. Each board is placed at it, then it advances by that board's
            // height plus a 30-vixel gap. For example, if a board is 150 high, Perks sits at 570 +
            // 150 + 30 = 750.
            float yPosition = 570;
            var playButton = new SpriteControl(this, RootControl, sheet.GetSprite("MainMenuItemBoard"));
            playButton.Text = "PLAY";
            playButton.TextSize = FontSize.Large;
            playButton.IsButton = true;
            playButton.Clicked += (s, e) =>
                                  {
                                      // The tutorial runs only on a first visit with zero XP.
                                      // OnLeavingScreen runs first so the platform ad is removed
                                      // before the tutorial goes on top. The flag is saved at
                                      // once, so the next Play goes to the games screen.
                                      if (ShouldShowTutorial())
                                      {
                                          OnLeavingScreen();
                                          ScreenManager.AddScreen(new TutorialScreen());
                                          PlatformDependencies.Settings.TutorialShown = true;
                                          PlatformDependencies.Settings.SaveChanges();
                                      }
                                      else
                                      {
                                          backgroundScreen.AddScreen(new GamesScreen(backgroundScreen));
                                      }
                                  };
            playButton.RelativePositionInVixels = new Vector2((size.X - playButton.WidthInVixels) / 2, yPosition);
            // Play and Store slide in from the right and Perks from the left. The delays of 1.0,
            // 1.1 and 1.2 s make them arrive one after another.
            var playButtonEntryAnimation = new ControlPositionAnimation(playButton, TimeSpan.FromSeconds(0.5), new Vector2(size.X, 0), Vector2.Zero);
            playButtonEntryAnimation.Delay = TimeSpan.FromSeconds(1);
            playButtonEntryAnimation.EaseFunction = EaseFunction.Exponential;
            playButtonEntryAnimation.Start();
            yPosition += playButton.HeightInVixels + 30;

            var peeksButton = new SpriteControl(this, RootControl, sheet.GetSprite("MainMenuItemBoard"));
            peeksButton.Text = "PERKS";
            peeksButton.TextSize = FontSize.Large;
            peeksButton.IsButton = true;
            peeksButton.Clicked += (s, e) => backgroundScreen.AddScreen(new BarracksScreen(backgroundScreen));
            peeksButton.RelativePositionInVixels = new Vector2((size.X - peeksButton.WidthInVixels) / 2, yPosition);
            var peeksButtonEntryAnimation = new ControlPositionAnimation(peeksButton, TimeSpan.FromSeconds(0.5), new Vector2(-size.X, 0), Vector2.Zero);
            peeksButtonEntryAnimation.Delay = TimeSpan.FromSeconds(1.1);
            peeksButtonEntryAnimation.EaseFunction = EaseFunction.Exponential;
            peeksButtonEntryAnimation.Start();
            yPosition += peeksButton.HeightInVixels + 30;

            var storeButton = new SpriteControl(this, RootControl, sheet.GetSprite("MainMenuItemBoard"));
            storeButton.Text = "STORE";
            storeButton.TextSize = FontSize.Large;
            storeButton.IsButton = true;
            storeButton.Clicked += (s, e) => backgroundScreen.AddScreen(new StoreScreen(backgroundScreen));
            storeButton.RelativePositionInVixels = new Vector2((size.X - storeButton.WidthInVixels) / 2, yPosition);
            var storeButtonEntryAnimation = new ControlPositionAnimation(storeButton, TimeSpan.FromSeconds(0.5), new Vector2(size.X, 0), Vector2.Zero);
            storeButtonEntryAnimation.Delay = TimeSpan.FromSeconds(1.2);
            storeButtonEntryAnimation.EaseFunction = EaseFunction.Exponential;
            storeButtonEntryAnimation.Start();

            var settingsButton = new SpriteControl(this, RootControl, sheet.GetSprite("SettingsButton"));
            settingsButton.IsButton = true;
            settingsButton.Clicked += (s, e) => backgroundScreen.AddScreen(new SettingsScreen(backgroundScreen));
            // Bottom-right corner, 10 vixels in from each edge and raised a further 100 vixels. It
            // rises 300 vixels into place after 1.5 s.
            settingsButton.RelativePositionInVixels = new Vector2(size.X - settingsButton.WidthInVixels - 10, size.Y - settingsButton.HeightInVixels - 10 - 100);
            var settingsButtonEntryAnimation = new ControlPositionAnimation(settingsButton, TimeSpan.FromSeconds(0.5), new Vector2(0, 300), Vector2.Zero);
            settingsButtonEntryAnimation.Delay = TimeSpan.FromSeconds(1.5);
            settingsButtonEntryAnimation.Start();

            var creditsButton = new SpriteControl(this, RootControl, sheet.GetSprite("Logo"));
            // Bottom-left. Its height offset is taken from the settings button, not from the logo
            // itself.
            creditsButton.RelativePositionInVixels = new Vector2(10, size.Y - settingsButton.HeightInVixels - 50 - 100);
            creditsButton.Clicked += (s, e) => backgroundScreen.AddScreen(new CreditsScreen(backgroundScreen));
            var creditsButtonEntryAnimation = new ControlPositionAnimation(creditsButton, TimeSpan.FromSeconds(0.5), new Vector2(0, 300), Vector2.Zero);
            creditsButtonEntryAnimation.Delay = TimeSpan.FromSeconds(1.9);
            creditsButtonEntryAnimation.EaseFunction = EaseFunction.Exponential;
            creditsButtonEntryAnimation.Start();

            var random = new FastRandom();
            // Ads show only while the ad-removal durable is not owned. In that case there is a 10%
            // chance that this menu instance uses the house ad.
            bool storeAvailable = !EarnableManager.Instance.HasDurable(DurablePurchase.AdRemoved);
            if (storeAvailable && random.NextDouble() < 0.1)
            {
                _houseAd = new SpriteControl(this, RootControl, sheet.GetSprite("PlaceholderAd"));
                _houseAd.IsButton = true;
                // Centres the ad between a point 100 vixels below the Store board and the top of
                // the logo. For example, with yMin 1000, yMax 1400 and ad height 200, y = 1000 +
                // 200 − 100 = 1100.
                var yMin = storeButton.RelativePositionInVixels.Y + storeButton.HeightInVixels + 100;
                var yMax = creditsButton.RelativePositionInVixels.Y;
                _houseAd.RelativePositionInVixels = new Vector2((size.X - _houseAd.WidthInVixels) / 2,
                                                                yMin + (yMax - yMin) / 2 - _houseAd.HeightInVixels / 2);
                _houseAd.Clicked += (s, e) =>
                                    {
                                        // A full-screen popup offering the ad-removal purchase. It
                                        // takes itself out of the visual tree when closed, so
                                        // repeated taps each build a fresh popup.
                                        var popup = new StoreItemPopup(this, Purchasable.TurnOffAds);
                                        popup.WidthInVixels = ResolutionProvider.SizeInVixels.X;
                                        popup.HeightInVixels = ResolutionProvider.SizeInVixels.Y;
                                        popup.Closed += (o, ev) => popup.RemoveFromVisualTree();
                                    };
                // Bounces up from 900 vixels below after 1.2 s.
                var adEntryAnimation = new ControlPositionAnimation(_houseAd, TimeSpan.FromSeconds(1), new Vector2(0, 900), Vector2.Zero);
                adEntryAnimation.Delay = TimeSpan.FromSeconds(1.2);
                adEntryAnimation.EaseFunction = EaseFunction.Bounce;
                adEntryAnimation.Start();
                _usingHouseAd = true;
            }

            // Zero means no version has been recorded yet. The latest version is stored without
            // showing a popup. An older stored version opens the what's-new popup for the changes
            // since then.
            int lastRunVersion = PlatformDependencies.Settings.VersionLastRun;
            if (lastRunVersion == 0)
            {
                PlatformDependencies.Settings.VersionLastRun = WhatsNewHistory.LatestVersion;
                PlatformDependencies.Settings.SaveChanges();
            }
            else if (lastRunVersion < WhatsNewHistory.LatestVersion)
            {
                // Pauses the screen, which removes the platform ad, while the popup is open. On
                // close the latest version is recorded and OnScreenShown resumes the ad and the
                // review check.
                OnLeavingScreen();
                var popup = new WhatsNewPopup(this, lastRunVersion);
                popup.Closed += (sender, args) =>
                                {
                                    PlatformDependencies.Settings.VersionLastRun = WhatsNewHistory.LatestVersion;
                                    PlatformDependencies.Settings.SaveChanges();
                                    OnScreenShown();
                                };
            }
        }

        private bool ShouldShowTutorial()
        {
            // Both conditions must hold, so a player who already has XP skips the tutorial even if
            // the flag was never saved.
            return !PlatformDependencies.Settings.TutorialShown
                && EarnableManager.Instance.Xp == 0;
        }

        /// <summary>
        /// Nulling the field lets the next OnScreenShown create a fresh ad control.
        /// </summary>
        public override void OnLeavingScreen()
        {
            base.OnLeavingScreen();

            if (_adControl != null)
            {
                _adControl.RemoveFromVisualTree();
                _adControl = null;
            }
        }

        public override void OnScreenShown()
        {
            base.OnScreenShown();

            bool storeAvailable = !EarnableManager.Instance.HasDurable(DurablePurchase.AdRemoved);
            // Creates an ad only when ads are not removed, none exists yet, and this instance has
            // no house ad.
            if (storeAvailable && _adControl == null && !_usingHouseAd)
            {
                _adControl = PlatformDependencies.UiFactory.CreateAdControl();
            }

            _checkUpsellReview = true;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Checked every frame, so a purchase made anywhere, such as through the house-ad
            // popup, removes both ad kinds on the next Update.
            bool storeAvailable = !EarnableManager.Instance.HasDurable(DurablePurchase.AdRemoved);
            if (!storeAvailable)
            {
                if (_houseAd != null)
                {
                    _houseAd.RemoveFromVisualTree();
                    _houseAd = null;
                }

                if (_adControl != null)
                {
                    _adControl.RemoveFromVisualTree();
                    _adControl = null;
                }
            }

            if (_checkUpsellReview)
            {
                _checkUpsellReview = false;
                // 60 * 15 is 900 seconds, or 15 minutes, of play. Closing the dialog clears
                // ShouldPromptForReview, so after the dialog is dismissed it is never offered
                // again. The action button opens the marketplace review page.
                if (StatsManager.Instance.TimePlayedInSeconds > 60 * 15 
                    && PlatformDependencies.Settings.ShouldPromptForReview)
                {
                    var dialog = new DialogPopup(this, "RATE GAME", "If you enjoy Steel Tactics, please let others know by rating our game in the marketplace.", "RATE GAME", false);
                    dialog.Closed += (s, e) => 
                                     {
                                         PlatformDependencies.Settings.ShouldPromptForReview = false;
                                         PlatformDependencies.Settings.SaveChanges();
                                     };
                    dialog.ActionPressed += (s, e) => PlatformDependencies.Navigation.OpenMarketplaceReviewPage();
                }
            }
        }
    }
}

/*
 * Drives the menus from the main menu through GameDriver and checks each job both on screen and in
 * the state behind it: EarnableManager's coins and durables, the settings file and SoundManager,
 * the stored last-run version and the game's Exiting event. Purchases go through OpenStore and
 * Buy, which find controls by their text or by their parent popup. A purchase paid by billing
 * completes only when the test calls CompletePurchaseForTest. PressBack builds its own InputState
 * and hands it to the top screen, then steps the game so the screen can act on it.
 */
using System;
using System.IO;
using System.Linq;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using MelneLor.Sounds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Tanks2Engine.Earnables;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;
using Tanks2WP8.Menus.Store;
using Tanks2WP8.Menus.WhatsNew;
using Tanks2WP8.Perks;
using Tanks2WP8.Platform;
using Xamarin.InAppBilling;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// The menu jobs from the main menu on (GameDriver): barracks, store, settings, credits,
    /// what's new and the back key.
    /// </summary>
    [Collection("MonoGame")]
    public class MenuJobTests
    {
        [Fact]
        public void BarracksListsEveryPerkLockedOnesMarkedEachWithItsPopup()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.FindText("PERKS"));
                driver.WaitForScreen<BarracksScreen>();

                // Level 0 with its XP bar; wins, losses and time played.
                driver.FindText(LevelInfo.GetXpForLevel(1) + " XP UNTIL LEVEL 1");
                // The count pins the stats block to exactly three styled text blocks; any other
                // StyledTextBlock on the screen breaks it.
                Assert.Equal(3, driver.Controls().OfType<StyledTextBlock>().Count());
                var perks = PerkUiInfo.GetAllPerks();
                var items = driver.Controls().OfType<PerkItemControl>().ToList();
                // Each perk from PerkUiInfo gets one item, so the list is tied to the data rather
                // than to a fixed number.
                Assert.Equal(perks.Count, items.Count);
                // A new player is at level 0: every perk of a later level carries the lock.
                Assert.Equal(perks.Count(p => p.UnlockLevel > 0), driver.Controls().Count(c => c.ToString() == "SpriteControl: BarracksTileLockIcon"));

                driver.Click(items.First());
                Assert.Single(driver.Controls().OfType<PerkItemPopup>());
            }
        }

        [Fact]
        public void BuyingWithCoinsRecordsTheItemAndShowsTheReceipt()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                // The test's own earnables data: 400 coins.
                PlatformDependencies.Settings.CachedCoins = 400;
                // Reset comes after the cached coins are set, so the manager starts from the 400.
                EarnableManager.Instance.Reset();
                var store = OpenStore(driver);

                Buy(driver, Purchasable.TurnOffAds);

                // 400 less the price leaves 100, so TurnOffAds is expected to cost 300 coins.
                Assert.Equal(100, EarnableManager.Instance.Coins);
                Assert.True(EarnableManager.Instance.HasDurable(DurablePurchase.AdRemoved));
                // The receipt is looked for among the controls of the store screen that OpenStore
                // returned.
                Assert.Single(store.Controls.OfType<StoreReceiptPopup>());
            }
        }

        [Fact]
        public void TooFewCoinsOpenTheRefillWhosePurchaseEndsUnpaid()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                // No coins are set, so a fresh home starts at 0 and CamoUnits cannot be paid for.
                var store = OpenStore(driver);

                Buy(driver, Purchasable.CamoUnits);
                Assert.Single(store.Controls.OfType<StoreCoinRefillPopup>());
                // Tapping the small tile in the refill popup starts a purchase that is left open.
                driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: StoreItemTileSmall"));
                // Five frames pass, and nothing has been paid or received yet.
                driver.Step(5);

                Assert.Equal(0, EarnableManager.Instance.Coins);
                Assert.False(EarnableManager.Instance.HasDurable(DurablePurchase.CamoUnits));
                Assert.Empty(store.Controls.OfType<StoreReceiptPopup>());

                // Only the test's own call completes a purchase: the coins come in with a receipt.
                BillingHandler.Connected.CompletePurchaseForTest("coins");
                driver.Step();
                // The completed purchase raises the coins from 0 to 80, and the receipt appears on
                // the same store screen.
                Assert.Equal(80, EarnableManager.Instance.Coins);
                Assert.Single(store.Controls.OfType<StoreReceiptPopup>());
            }
        }

        [Fact]
        public void SettingsSwitchesAreSavedAndHonouredAndSignInOpensItsPopup()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: SettingsButton"));
                var settings = driver.WaitForScreen<SettingsScreen>();
                // Music, sound effects, notifications; each toggle is ON then OFF.
                var toggles = driver.Controls().OfType<ToggleControl>().ToList();
                // toggles[1] is the sound effects toggle, and its last child is OFF.
                driver.Click(toggles[1].Children.Last());
                // toggles[2] is notifications, and its first child is ON.
                driver.Click(toggles[2].Children.First());

                // The file is read straight from the home's Documents folder, so the checks show
                // the taps were written out without any restart.
                var saved = File.ReadAllText(Path.Combine(driver.Home, "Documents", "settings.txt"));
                Assert.Contains("\"PlaySounds\":false", saved);
                Assert.Contains("\"NotificationsAreEnabled\":true", saved);
                // With sound effects off, PlayEffect is expected to return false, so the setting
                // is honoured and not only stored.
                Assert.False(SoundManager.Instance.PlayEffect("NavigateOut"));

                driver.Click(driver.FindText("SIGN IN"));
                Assert.Single(settings.Controls.OfType<LogInPopup>());
            }
        }

        [Fact]
        public void CreditsLinksOpenThroughNavigation()
        {
            // The text captured from the error stream is searched below for the intents the links
            // started.
            var opened = GameDriver.CaptureErrors(() =>
            {
                using (var driver = new GameDriver())
                {
                    driver.WaitForScreen<MainMenuScreen>();
                    driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: Logo"));
                    driver.WaitForScreen<CreditsScreen>();
                    driver.Click(driver.FindText("WEBSITE"));
                    driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: TwitterIcon"));
                }
            });

            // The stand-in activity reports each intent it is asked to start.
            Assert.Contains("StartActivity android.intent.action.VIEW http://www.studio-site.example", opened);
            Assert.Contains("StartActivity android.intent.action.VIEW http://www.twitter.com/examplestudio", opened);
        }

        [Fact]
        public void WhatsNewIsShownOnceAfterAnUpdate()
        {
            string home;
            using (var driver = new GameDriver())
            {
                home = driver.Home;
                driver.WaitForScreen<MainMenuScreen>();
                Assert.Empty(driver.Controls().OfType<WhatsNewPopup>());
                // As if the last run had been of an older version.
                PlatformDependencies.Settings.VersionLastRun = WhatsNewHistory.LatestVersion - 1;
                // It is saved so the second driver, which shares this home, reads it.
                PlatformDependencies.Settings.SaveChanges();
            }

            using (var driver = new GameDriver(home))
            {
                driver.WaitForScreen<MainMenuScreen>();
                driver.Find<WhatsNewPopup>().Close();
                // Once the popup is closed, the stored version is expected to equal LatestVersion,
                // so a later start is no longer one behind.
                Assert.Equal(WhatsNewHistory.LatestVersion, PlatformDependencies.Settings.VersionLastRun);
            }
        }

        [Fact]
        public void BackLeavesThePopupThenTheScreenAndOnTheMainMenuEndsTheGame()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                var store = OpenStore(driver);
                // This opens the item's popup over the store.
                driver.Click(driver.Find<StoreItemControl>());

                PressBack(driver);
                Assert.Empty(store.Controls.OfType<StoreItemPopup>());
                // The first back removes only the popup, and the store stays on top.
                Assert.Same(store, driver.TopScreen);

                PressBack(driver);
                driver.WaitForScreen<MainMenuScreen>();

                bool exited = false;
                // The handler is attached before the last back so it sees the game end.
                driver.Game.Exiting += (s, e) => exited = true;
                PressBack(driver);
                Assert.True(exited);
            }
        }

        private static StoreScreen OpenStore(GameDriver driver)
        {
            driver.Click(driver.FindText("STORE"));
            // WaitForScreen returns the screen, so callers can search its own controls.
            return driver.WaitForScreen<StoreScreen>();
        }

        /// <summary>
        /// Taps the item's tile in the store, then BUY in its confirmation popup.
        /// </summary>
        private static void Buy(GameDriver driver, Purchasable purchasable)
        {
            // The name is upper-cased to match the tile's text exactly.
            string name = PurchasableInfo.GetInfo(purchasable).Name.ToUpper();
            driver.Click(driver.Find<StoreItemControl>(c => c.Children.OfType<TextBlock>().Any(t => t.Text == name)));
            // Requiring the item popup as parent keeps other menu buttons on the screen from
            // matching.
            driver.Click(driver.Find<MenuButton>(b => b.Parent is StoreItemPopup));
        }

        /// <summary>
        /// Presses and releases Escape, the desktop's back key, on the top screen.
        /// </summary>
        private static void PressBack(GameDriver driver)
        {
            var frame = TimeSpan.FromMilliseconds(16);
            var input = new InputState();
            input.Update(new KeyboardState(), new MouseState(), frame);
            // The first update has no key down and the second has Escape down, so the state holds
            // Escape up in the previous frame and down in the current one.
            input.Update(new KeyboardState(Keys.Escape), new MouseState(), frame + frame);
            // The game time matches the second update, 32 ms in.
            driver.TopScreen.HandleInput(new GameTime(frame + frame, frame), input);
            // One step lets the screen act on the back key, for example by leaving.
            driver.Step();
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using MelneLor.Controls;
using Tanks2Engine.Maps;
using Tanks2WP8.Android;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Menus;
using Tanks2WP8.Tutorial;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// The first start and the tutorial, through the game as Program launches it (GameDriver):
    /// each step is driven by a tap on the control it waits for.
    /// </summary>
    [Collection("MonoGame")]
    public class TutorialJobTests
    {
        [Fact]
        public void FirstStartShowsTheBootScreenThenTheMenuWhosePlayStartsTheTutorial()
        {
            using (var driver = new GameDriver())
            {
                driver.RunUntil(() => driver.TopScreen is BootScreen);
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.FindText("PLAY"));
                driver.RunUntil(() => driver.TopScreen is TutorialScreen tutorial && tutorial.Dialog.Title == "TRAINING PROGRAM");
            }
        }

        /// <summary>
        /// A player who has earned XP (one upgrading from an older version) goes to the games list.
        /// </summary>
        [Fact]
        public void APlayerWithXpIsNotSentToTheTutorial()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                EarnableManager.Instance.RecordTransaction(Guid.NewGuid(), "Game won", 100, 0);
                driver.Click(driver.FindText("PLAY"));
                driver.WaitForScreen<GamesScreen>();
                Assert.False(new AndroidSettings().TutorialShown);
            }
        }

        [Fact]
        public void TheTutorialRunsToItsEndThenSettingsReplaysIt()
        {
            using (var driver = new GameDriver())
            {
                driver.WaitForScreen<MainMenuScreen>();
                driver.Click(driver.FindText("PLAY"));
                driver.RunUntil(() => driver.TopScreen is TutorialScreen);
                var tutorial = (TutorialScreen)driver.TopScreen;
                var dialog = tutorial.Dialog;
                var hud = tutorial.HudControl;

                // A dialog button is tapped until the dialog moves on (taps during its animation
                // are let go); then the next text is awaited.
                void Continue(string button, string next)
                {
                    string text = dialog.Text;
                    driver.RunUntil(() =>
                    {
                        var shown = driver.TryFindText(button);
                        if (shown != null)
                        {
                            driver.Click(shown);
                        }
                        return dialog.Text != text;
                    });
                    driver.RunUntil(() => dialog.Text.StartsWith(next));
                }

                // Lets the entry animations (half a second at most) end.
                void Settle()
                {
                    var time = Stopwatch.StartNew();
                    driver.RunUntil(() => time.ElapsedMilliseconds > 600);
                }

                // Any other control is tapped once, when its entry animation is over.
                void Tap(Control control, string next)
                {
                    Settle();
                    driver.Click(control);
                    driver.RunUntil(() => dialog.Text.StartsWith(next));
                }

                // A highlighted map cell (the highlight itself, or the one whose sprite has the tooltip).
                Control Cell(string tooltip)
                {
                    driver.RunUntil(() => driver.Controls().Any(c => c.Tooltip == tooltip));
                    Settle();
                    return driver.Find<MapPositionHighlighter>(h => h.Tooltip == tooltip || h.Children.Any(c => c.Tooltip == tooltip));
                }

                driver.RunUntil(() => dialog.Text.StartsWith("Three minutes"));
                Continue("START", "Take a moment");
                Continue("CONTINUE", "You can view your score");
                Continue("CONTINUE", "You can view your hero");
                Continue("CONTINUE", "Tap the friendly barracks");

                driver.Click(Cell("BARRACKS"));
                Tap(driver.Find<BuyUnitControl>().Button, "Tap the Scout");
                driver.Click(Cell("SCOUT"));

                // Only the cell next to the enemy is taken: the city's cell plays an error and the
                // step stays.
                var moveHere = Cell("MOVE HERE");
                driver.Click(driver.Controls().OfType<CityControl>().OrderBy(c => c.AbsolutePositionInPixels.Y).First());
                Tap(driver.FindText("NEXT"), "The green area");
                driver.Step(10);
                Assert.StartsWith("The green area", dialog.Text);
                driver.Click(moveHere);
                Tap(driver.FindText("NEXT"), "In Attack Mode");

                driver.Click(Cell("ATTACK HERE"));
                Tap(driver.FindText("CONFIRM"), "You destroyed the enemy unit");
                Assert.Null(tutorial.TurnBuilder.GetUnitByPosition(new MapPosition(7, 5)));
                Continue("CONTINUE", "When you are done moving");

                // The enemy's scripted turn follows the submitted one.
                Tap(hud.PlayButton, "Your Scout was damaged");
                Continue("CONTINUE", "Your active perk is Heal");
                Continue("CONTINUE", "To speed things up");
                Tap(hud.SettingsButton, "For training purposes");
                Tap(driver.Find<MenuButton>(b => b.ToString() == "MenuButton: BOOST POWER"), "Now that your active perk");
                Tap(driver.Find<ActivePerkControl>(), "Boost Power is available");
                Continue("CONTINUE", "Some units, like the Scout");

                driver.Click(Cell("SCOUT"));
                driver.Click(Cell("CITY"));
                Tap(driver.FindText("NEXT"), "Your Scout automatically switched");
                Tap(driver.FindText("CONFIRM"), "You earned your first city point");
                Assert.Contains(new MapPosition(6, 2), tutorial.TurnBuilder.Game.CapturedPositions[0]);
                Continue("CONTINUE", "Nice job!");

                driver.RunUntil(() =>
                {
                    if (driver.TopScreen == tutorial)
                    {
                        driver.Click(driver.FindText("CONTINUE"));
                    }
                    return driver.TopScreen is MainMenuScreen;
                });
                Assert.True(new AndroidSettings().TutorialShown);

                driver.Click(driver.Find<SpriteControl>(c => c.ToString() == "SpriteControl: SettingsButton"));
                driver.RunUntil(() => driver.TopScreen is SettingsScreen);
                driver.RunUntil(() =>
                {
                    driver.Click(driver.FindText("REPLAY"));
                    return driver.TopScreen is TutorialScreen;
                });
                Assert.NotSame(tutorial, driver.TopScreen);
            }
        }
    }
}

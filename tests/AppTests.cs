/*
 * Builds a MonoGame Game that is never run, with an 800x480 screen manager, the shipped sprite
 * sheets, fonts, textures, sounds and the tutorial map, then sets a HUD over a fresh tutorial game
 * on an empty control screen. Tests change the game only through the TurnBuilder. They advance it
 * with Tick, which calls the screen's Update, and tap with Mouse, which feeds the shared
 * InputState into HandleInput. Both steps move one shared 16 ms frame clock. Settings come from a
 * proxy that answers every call with a default, and xUnit builds and disposes a new instance for
 * each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using MelneLor.Misc;
using MelneLor.Sounds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Earnables;
using Tanks2WP8.GameUI;
using Tanks2WP8.Maps;
using Tanks2WP8.Menus;
using Tanks2WP8.Perks;
using Tanks2WP8.Platform;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// The match screen's parts on the tutorial map, with the content the build ships (run under
    /// Xvfb): the dashboard's counters and perk button, and a unit's move played back.
    /// </summary>
    [Collection("MonoGame")]
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Game times are Frame * _frame, so each Tick or mouse event moves the clock on by 16 ms.
        /// </summary>
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);
        private readonly Game _game = new Game();
        private readonly ControlBasedScreen _screen;
        private readonly InputState _input = new InputState();
        private readonly GameData _gameData;
        private readonly TurnBuilder _turnBuilder;
        private readonly HudControl _hud;
        /// <summary>
        /// Tick and Mouse both increment this one counter, so input and update times always
        /// increase together and never repeat.
        /// </summary>
        private int _frame;

        public AppTests()
        {
            // Logged failures stay silent, but the logger's Assert throws, so a failed engine
            // assertion fails the test.
            Logger.Instance = new QuietLogger();
            // A new player: every setting at its default (no XP, no coins).
            PlatformDependencies.Settings = DispatchProxy.Create<ISettings, DefaultSettings>();
            EarnableManager.Instance = new EarnableManager();
            // With mouse touch points on, the mouse states sent by Mouse reach the controls as
            // touches and gestures.
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;
            // The Game is never run, so the graphics device is created here by hand before any
            // content is loaded.
            var graphics = new GraphicsDeviceManager(_game);
            ((IGraphicsDeviceManager)graphics).CreateDevice();
            _game.Content.RootDirectory = "Content";
            var content = _game.Content;
            // An 800x480 device on the 800 assets, as the game picks them for that screen.
            var screenManager = new ScreenManager(_game, new ResolutionProvider(800, 480, new[] { 800, 1280, 2048 }));
            FontManager.Instance.LoadContent(_game, screenManager.ResolutionProvider);
            foreach (var sheet in new[] { "HUD", "Perks", "Popover", "Popover2", "Menus", "NewGame" })
            {
                // Each sheet uses its -800 asset, matching the 800 size set on the resolution
                // provider above.
                SpriteSheet.Load(content, sheet, "Sprites/" + sheet + "-800");
            }
            MapUIManager.Instance.SetSpriteSheet(SpriteSheet.Load(content, "Terrain", "Sprites/Terrain-800"));
            UnitUI.Initialize(new Dictionary<Skin, SpriteSheet[]>
            {
                { Skin.Default, new[] { SpriteSheet.Load(content, "Units", "Sprites/Units-800"), SpriteSheet.Load(content, "UnitsRed", "Sprites/Units_red-800") } },
                { Skin.Camouflage, new[] { SpriteSheet.Load(content, "UnitsCamo", "Sprites/Units_camo-800"), SpriteSheet.Load(content, "UnitsRedCamo", "Sprites/Units_camo_red-800") } }
            });
            new TextureManager(content, "800", "Heal", "Explosion", "Explosion2", "Explosion3", "Explosion4", "Explosion5",
                "Smoke", "Sparkle", "Circle", "Star", "Exclamation", "Fireball", "Spark");
            SoundManager.Initialize(content);
            var mapFile = Path.Combine(AppContext.BaseDirectory, "Content", "Maps", "Tutorial.xml");
            // The map is registered under the same name that GenerateGame is given below.
            MapManager.Instance.AddMapByCanonicalName("Tutorial", new Map("Tutorial", XDocument.Load(mapFile)));
            _screen = new MatchScreen();
            screenManager.AddScreen(_screen);

            // The tutorial's loadout: Heal perk, 75 money.
            _gameData = GameGenerator.GenerateGame("Tutorial");
            // The HUD tests read these values: 75 is the money counter's first text, and Heal is
            // the perk the button uses.
            _gameData.PlayerStats[0].ActivePerk = ActivePerk.Heal;
            _gameData.PlayerStats[0].Money = 75;
            // The HUD reads the game from this TurnBuilder, so actions played through it show on
            // the next Tick.
            _turnBuilder = new TurnBuilder(_gameData);
            // Sized to the whole screen in vixels, so its children have real bounds for Tap to
            // hit.
            _hud = new HudControl(_screen, "AI", false, true, 0, Guid.NewGuid(), null)
            {
                WidthInVixels = _screen.ResolutionProvider.SizeInVixels.X,
                HeightInVixels = _screen.ResolutionProvider.SizeInVixels.Y,
                TurnBuilder = _turnBuilder
            };
        }

        public void Dispose()
        {
            // Closes the window and device made for this test instance.
            _game.Dispose();
        }

        [Fact]
        public void BuyingAUnitLowersTheMoneyCounterAtOnce()
        {
            Assert.Contains("75", Texts(_hud));

            _turnBuilder.PlayAction(new BuyAction { Position = new MapPosition(9, 1), UnitType = UnitType.Scout });
            Tick();

            // Tick lets the HUD refresh once. The expected text is 75 minus the scout's cost,
            // formatted by ToUIString.
            Assert.Contains((75 - UnitInfo.GetUnitInfo(UnitType.Scout).Cost).ToUIString(), Texts(_hud));
        }

        [Fact]
        public void ThePerkButtonUsesThePerkOnlyOnceItsCostIsCharged()
        {
            // Counts the ActivePerk events raised by the HUD.
            int used = 0;
            _hud.ActivePerk += (s, e) => used++;
            var perkButton = Control.GetChildrenRecursively(_hud).OfType<ActivePerkControl>().Single();

            // Power is still 0 here, so the tap opens a PerkItemPopup instead of using the perk.
            Tap(perkButton);
            Assert.Equal(0, used);
            var popup = _screen.Controls.OfType<PerkItemPopup>().Single();
            // Closed so it cannot take the next tap.
            popup.Close();

            // Raises the player's power; the second tap then uses the perk once.
            _turnBuilder.PlayAction(new BoostPowerAction());
            Tap(perkButton);
            Assert.Equal(1, used);
        }

        [Fact]
        public void AMovePlayedBackEndsOnItsDestination()
        {
            var map = new MapControl(_screen, null, MapUIManager.Instance.GetMapUI(_gameData.Map))
            {
                WidthInVixels = _screen.ResolutionProvider.SizeInVixels.X,
                HeightInVixels = _screen.ResolutionProvider.SizeInVixels.Y
            };
            _turnBuilder.PlayAction(new BuyAction { Position = new MapPosition(9, 1), UnitType = UnitType.Scout });
            // Built after the buy, so the new scout has a unit control to move.
            MapControlHelper.CreateMapControls(map, _turnBuilder, 0, _gameData);
            var scout = _turnBuilder.GetUnitByPosition(new MapPosition(9, 1));
            // The path runs down the map, so every step but one is vertical.
            var move = new MoveUnitAction(1) { UnitId = scout.Id, Destination = new MapPosition(8, 5) };

            // The simulation plays the move back on the map control and raises Complete at its
            // end.
            var simulation = SimulationFactory.GetSimulation(move, map, _turnBuilder, 0, _hud);
            bool done = false;
            simulation.Complete += (s, e) => done = true;
            simulation.Start();
            // At most 3000 frames, or 48 s of game time at 16 ms a frame.
            for (int i = 0; i < 3000 && !done; i++)
            {
                Tick();
            }

            Assert.True(done);
            // Checks the unit control's final position, not just the game data.
            Assert.Equal(new MapPosition(8, 5), map.FindUnitControl(scout.Id).Position);
        }

        private static List<string> Texts(Control control)
        {
            return Control.GetChildrenRecursively(control).OfType<TextBlock>().Select(t => t.Text).ToList();
        }

        /// <summary>
        /// A mouse click on the middle of the control; the screen takes device pixels.
        /// </summary>
        private void Tap(Control control)
        {
            var resolution = _screen.ResolutionProvider;
            // Centre is the absolute position plus half the size in pixels, times DeviceScale. For
            // example, at scale 1 a control at (100, 50) that is 80x40 pixels gives (140, 70).
            var centre = (control.AbsolutePositionInPixels + resolution.VixelToPixel(new Vector2(control.WidthInVixels, control.HeightInVixels)) / 2) * resolution.DeviceScale;
            // A press and then a release, on separate frames, make one click.
            Mouse((int)centre.X, (int)centre.Y, true);
            Mouse((int)centre.X, (int)centre.Y, false);
        }

        private void Mouse(int x, int y, bool leftPressed)
        {
            var left = leftPressed ? ButtonState.Pressed : ButtonState.Released;
            // Only the left button varies; the others stay released.
            var state = new MouseState(x, y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            _frame++;
            // The input state is updated before HandleInput, so the screen compares this mouse
            // state with the one before.
            _input.Update(new KeyboardState(), state, Frame * _frame);
            _screen.HandleInput(new GameTime(Frame * _frame, Frame), _input);
        }

        private void Tick()
        {
            _frame++;
            _screen.Update(new GameTime(Frame * _frame, Frame), false, false);
        }

        private sealed class MatchScreen : ControlBasedScreen
        {
        }

        /// <summary>
        /// Every member call returns the zero value of a value-type result and null otherwise,
        /// including void. For example, an int getter gives 0 and a bool getter gives false, so the
        /// player starts with no XP or coins.
        /// </summary>
        public class DefaultSettings : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Activator.CreateInstance on a value type gives its zero value.
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        private sealed class QuietLogger : ILogger
        {
            public void LogExpectedException(string context, Exception e) { }
            public void LogUnexpectedException(string context, Exception e) { }
            public void LogError(Exception e) { }
            public void LogUnexpected(string message) { }
            public void LogSuspiciousAction(string s) { }
            /// <summary>
            /// Throws on a false condition instead of logging it.
            /// </summary>
            public void Assert(bool condition, string message) { if (!condition) throw new Exception(message); }
            public void LogEvent(string eventName, params KeyValuePair<string, string>[] parameters) { }
        }
    }
}

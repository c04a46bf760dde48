/*
 * Tests the MelneLor control framework on a real MonoGame Game without GameDriver. Each test gets
 * a fresh TestGame, a ScreenManager with an 800x480 resolution and one ControlBasedScreen. Mouse
 * feeds a MouseState into a shared InputState and hands it to the screen. Tick calls the screen's
 * Update. Both advance one frame counter, so time grows by 16 ms per call and the input and update
 * times stay ordered.
 */
using System;
using System.Collections.Generic;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Tanks2Engine.Utilities;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// Every test class in this collection runs one at a time, which keeps MonoGame's static state,
    /// such as TouchPanel, from being shared across threads.
    /// </summary>
    [CollectionDefinition("MonoGame", DisableParallelization = true)]
    public class MonoGameCollection
    {
    }

    /// <summary>
    /// The UI framework on a real MonoGame game (run under Xvfb): screens get mouse input through
    /// InputState, animations run in the screen's frame tick.
    /// </summary>
    [Collection("MonoGame")]
    public class UiFrameworkTests : IDisposable
    {
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);
        private readonly Game _game = new TestGame();
        private readonly ScreenManager _screenManager;
        private readonly TestScreen _screen;
        private readonly InputState _input = new InputState();
        /// <summary>
        /// This counts the frames handed out so far; each Mouse or Tick call adds one.
        /// </summary>
        private int _frame;

        public UiFrameworkTests()
        {
            // TestLogger discards everything, so logging calls from the framework have no effect
            // here.
            Logger.Instance = new TestLogger();
            // These let mouse input reach the controls as touch points and gestures.
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;
            // An 800x480 device with 480-pixel assets: 4 vixels to the pixel, device scale 1.
            _screenManager = new ScreenManager(_game, new ResolutionProvider(800, 480, new[] { 480 }));
            _screen = new TestScreen();
            _screenManager.AddScreen(_screen);
        }

        public void Dispose()
        {
            // xUnit creates an instance per test, so each test disposes the game it made.
            _game.Dispose();
        }

        [Fact]
        public void MouseClickOnAButtonRaisesClicked()
        {
            // At 4 vixels to the pixel the button covers pixels 100 to 150 across and 100 to 125
            // down, so the point (120, 110) falls inside it.
            var button = new Control(_screen) { RelativePositionInVixels = new Vector2(400, 400), WidthInVixels = 200, HeightInVixels = 100 };
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;

            Mouse(120, 110, true);
            Mouse(120, 110, false);

            Assert.Equal(1, clicks);
        }

        [Fact]
        public void MouseDragScrollsAScrollableControl()
        {
            // 3000 vixels of content in an 800-vixel view leave room to scroll down.
            var list = new Control(_screen)
            {
                WidthInVixels = 800, HeightInVixels = 800, IsVerticalScrollEnabled = true, ScrollableSizeInVixels = new Vector2(800, 3000)
            };

            // Three pressed frames move from y 150 to y 90, a 60-pixel drag upward, and the
            // release ends it.
            Mouse(100, 150, true);
            Mouse(100, 120, true);
            Mouse(100, 90, true);
            Mouse(100, 90, false);

            // 60 pixels up are 240 vixels of scroll.
            Assert.Equal(-240, list.ScrollOffsetInVixels.Y);
        }

        [Fact]
        public void StartedAnimationRunsToItsEndAndCompletes()
        {
            var control = new Control(_screen);
            bool completed = false;
            var group = new AnimationGroup
            {
                new ControlOpacityAnimation(control, TimeSpan.FromMilliseconds(100), 0, 1),
                new ControlPositionAnimation(control, TimeSpan.FromMilliseconds(200), Vector2.Zero, new Vector2(50, 0))
            };
            group.Complete += (s, e) => completed = true;
            group.Start();

            // Twenty ticks of 16 ms make 320 ms, past the 200 ms of the longer animation.
            for (int i = 0; i < 20; i++)
                Tick();

            Assert.True(completed);
            Assert.Equal(new Vector2(50, 0), control.ScrollOffsetInVixels);
        }

        private void Mouse(int x, int y, bool leftPressed)
        {
            var left = leftPressed ? ButtonState.Pressed : ButtonState.Released;
            var state = new MouseState(x, y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            _frame++;
            _input.Update(new KeyboardState(), state, Frame * _frame);
            // The screen gets the input straight after the update, with no ScreenManager pass in
            // between.
            _screen.HandleInput(Time(Frame * _frame), _input);
        }

        private void Tick()
        {
            _frame++;
            _screen.Update(Time(Frame * _frame), false, false);
        }

        private static GameTime Time(TimeSpan total)
        {
            // Each GameTime carries the total so far and an elapsed time of one 16 ms frame.
            return new GameTime(total, Frame);
        }

        private sealed class TestGame : Game
        {
            public TestGame()
            {
                // The manager isn't kept, because MonoGame's GraphicsDeviceManager constructor
                // registers it with the game.
                new GraphicsDeviceManager(this);
            }
        }

        private sealed class TestScreen : ControlBasedScreen
        {
            public TestScreen()
            {
                // FreeDrag is added so that mouse drags arrive as the drag gestures scrolling
                // needs.
                EnabledGestures |= GestureType.FreeDrag;
            }
        }

        private sealed class TestLogger : ILogger
        {
            public void LogExpectedException(string context, Exception e) { }
            public void LogUnexpectedException(string context, Exception e) { }
            public void LogUnexpected(string message) { }
            public void LogSuspiciousAction(string s) { }
            public void Assert(bool condition, string message) { }
            public void LogEvent(string eventName, params KeyValuePair<string, string>[] parameters) { }
            public void LogError(Exception e) { }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using MelneLor.Controls;
using MelneLor.GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Tanks2Server;
using Tanks2WP8;
using Tanks2WP8.Networking;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// Starts the game as Program does (Activity1 launched with an intent), over a personal folder
    /// (HOME) of the test's own, and steps it frame by frame with Game.RunOneFrame(). Controls are
    /// clicked with a mouse press and release fed through an InputState into their screen, as
    /// the game's own input does. Use in the "MonoGame" collection, under Xvfb.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly InputState _input = new InputState();
        private TimeSpan _inputTime;

        /// <summary>
        /// Launches Activity1 over the personal folder home (a fresh one when null); param is the
        /// intent's "param" extra (a launch parameter such as "game=&lt;guid&gt;").
        /// </summary>
        public GameDriver(string home = null, string param = null)
        {
            Home = home ?? NewHome();
            Environment.SetEnvironmentVariable("HOME", Home);
            AndroidGameActivity.SkipRun = true;

            var intent = new Intent();
            if (param != null)
            {
                intent.PutExtra("param", param);
            }

            Activity = new Activity1();
            Activity.Launch(intent);
        }

        public string Home { get; }

        public Activity1 Activity { get; }

        public Game Game
        {
            get { return Activity.Game; }
        }

        /// <summary>
        /// The top screen of this game's screen manager (null before the first frame has loaded it).
        /// </summary>
        public GameScreen TopScreen
        {
            get { return Game.Components.OfType<ScreenManager>().FirstOrDefault()?.GetScreens().LastOrDefault(); }
        }

        public static string NewHome()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t2home-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Game.RunOneFrame();
            }
        }

        /// <summary>
        /// Steps the game until done() holds; fails the test after maxFrames.
        /// </summary>
        public void RunUntil(Func<bool> done, int maxFrames = 1200)
        {
            for (int i = 0; !done(); i++)
            {
                Assert.True(i < maxFrames, "Gave up after " + maxFrames + " frames; top screen: " + TopScreen);
                Game.RunOneFrame();
            }
        }

        /// <summary>
        /// Steps until a T is the top screen, then lets its entry animations finish.
        /// </summary>
        public T WaitForScreen<T>(int maxFrames = 1200) where T : GameScreen
        {
            RunUntil(() => TopScreen is T, maxFrames);
            Step(120);
            return Assert.IsAssignableFrom<T>(TopScreen);
        }

        /// <summary>
        /// Every control of the top screen (or of the given one), depth first.
        /// </summary>
        public IEnumerable<Control> Controls(GameScreen screen = null)
        {
            var controls = ((ControlBasedScreen)(screen ?? TopScreen)).Controls;
            return controls.ToList().SelectMany(Control.GetChildrenRecursively);
        }

        public T Find<T>(Func<T, bool> match = null) where T : Control
        {
            var found = Controls().OfType<T>().FirstOrDefault(c => match == null || match(c));
            Assert.True(found != null, "No such " + typeof(T).Name + " on " + TopScreen);
            return found;
        }

        /// <summary>
        /// The visible control that shows this text (a text block, a sprite or a three-grid button).
        /// </summary>
        public Control FindText(string text)
        {
            var found = TryFindText(text);
            Assert.True(found != null, "Nothing shows " + text + " on " + TopScreen);
            return found;
        }

        /// <summary>
        /// The same, or null while nothing shows it (a control between its animations).
        /// </summary>
        public Control TryFindText(string text)
        {
            return Controls().FirstOrDefault(c => c.IsVisible && text == (c is TextBlock t ? t.Text : c is SpriteControl s ? s.Text : c is ThreeGrid g ? g.Text : null));
        }

        /// <summary>
        /// Presses and releases the mouse over the middle of the control, then steps one frame.
        /// </summary>
        public void Click(Control control)
        {
            Point middle = control.AbsoluteBoundsInPixels.Center;
            Tap(control.Screen, middle.ToVector2() * control.ResolutionProvider.DeviceScale);
            Step();
        }

        /// <summary>
        /// Presses and releases the mouse at a point of the window (device pixels) on the screen.
        /// </summary>
        public void Tap(GameScreen screen, Vector2 position)
        {
            foreach (var button in new[] { ButtonState.Pressed, ButtonState.Released })
            {
                _inputTime += Frame;
                var mouse = new MouseState((int)position.X, (int)position.Y, 0, button, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                _input.Update(new KeyboardState(), mouse, _inputTime);
                screen.HandleInput(new GameTime(_inputTime, Frame), _input);
            }
        }

        /// <summary>
        /// Runs run with the console's error stream (where the game reports failures and the
        /// stand-ins what they are asked to do) captured, and gives what was written to it.
        /// </summary>
        public static string CaptureErrors(Action run)
        {
            var errors = new StringWriter();
            var oldError = Console.Error;
            Console.SetError(errors);
            try
            {
                run();
            }
            finally
            {
                Console.SetError(oldError);
            }

            return errors.ToString();
        }

        /// <summary>
        /// Ends the activity as Android does (pause, stop, destroy) and closes the game's window.
        /// </summary>
        public void Dispose()
        {
            Activity.Finish();
            Game.Dispose();
            AndroidGameActivity.SkipRun = false;
            Environment.SetEnvironmentVariable("HOME", _oldHome);
        }
    }

    /// <summary>
    /// The game server stand-in on a free port of this machine, with the game's NetworkOperations
    /// pointed at it until it is disposed.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public LocalServer()
        {
            Server.Start();
            NetworkOperations.ServerAddress = Server.Address;
        }

        public GameServer Server { get; } = new GameServer(0);

        public void Dispose()
        {
            NetworkOperations.ServerAddress = null;
            Server.Stop();
        }
    }
}

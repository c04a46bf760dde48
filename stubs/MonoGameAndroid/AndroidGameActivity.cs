// Stands in for MonoGame-Android's Microsoft.Xna.Framework.AndroidGameActivity, the Activity that hosts a
// Game, and plays Android's part in launching it (Launch) on the desktop, where DesktopGL runs the game.
using System;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Activity
    {
        /// <summary>
        /// Set by a test before Launch: OnCreate then ends at SetContentView, short of Game.Run(),
        /// and the test steps Game with RunOneFrame() and ends the activity with Finish().
        /// </summary>
        public static bool SkipRun { get; set; }

        /// <summary>
        /// The game this activity hosts, known from SetContentView on. MonoGame-Android links the two
        /// inside the framework; DesktopGL keeps the game it runs in its internal Game.Instance.
        /// </summary>
        public Game Game { get; private set; }

        /// <summary>
        /// Creates, starts and resumes the activity for the intent, as Android does. Game.Run() in
        /// OnCreate blocks on DesktopGL until the window closes, so OnStart and OnResume run from
        /// SetContentView just before it, and the activity is finished once it returns.
        /// </summary>
        public void Launch(Intent intent)
        {
            // Android gives the app its personal folder; .NET finds it only once it exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Intent = intent;
            try
            {
                OnCreate(null);
            }
            catch (RunSkippedException)
            {
                return;
            }

            Finish();
        }

        public override void SetContentView(View view)
        {
            Game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            view.Width = Game.Window.ClientBounds.Width;
            view.Height = Game.Window.ClientBounds.Height;

            // What the user types goes to the text box that has focus, as the soft keyboard's
            // input does on Android.
            Game.Window.TextInput += (sender, e) =>
            {
                var editText = CurrentFocus as EditText;
                if (editText != null)
                {
                    editText.OnTextInput(e.Character);
                }
            };

            OnStart();
            OnResume();

            if (SkipRun)
            {
                throw new RunSkippedException();
            }
        }

        /// <summary>
        /// Ends OnCreate where it would call Game.Run(), for a test that steps the game itself.
        /// </summary>
        private class RunSkippedException : Exception
        {
        }
    }
}

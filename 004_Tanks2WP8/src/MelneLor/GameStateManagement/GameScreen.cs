using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Controls;

namespace MelneLor.GameStateManagement
{
    /// <summary>
    /// One layer of the screen stack kept by ScreenManager. Transitions are instant: a screen is
    /// Active unless a non-popup screen above it covers it, and then it is Hidden.
    /// </summary>
    public abstract class GameScreen
    {
        protected GameScreen()
        {
            // Screens build their controls in the constructor, before AddScreen runs, so the
            // manager's values are taken at once; AddScreen sets them again.
            ScreenManager = ScreenManager.Instance;
            ResolutionProvider = ScreenManager.ResolutionProvider;
        }

        public ScreenManager ScreenManager { get; internal set; }

        public ResolutionProvider ResolutionProvider { get; set; }

        /// <summary>
        /// ScreenManager copies this to TouchPanel.EnabledGestures when the screen becomes the top
        /// of the stack.
        /// </summary>
        public GestureType EnabledGestures { get; protected set; }

        /// <summary>
        /// A popup leaves the screens below it uncovered.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public bool IsExiting { get; protected internal set; }

        public ScreenState ScreenState { get; protected set; }

        public virtual void Activate(bool instancePreserved)
        {
        }

        public virtual void Unload()
        {
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            ScreenState = coveredByOtherScreen ? ScreenState.Hidden : ScreenState.Active;
        }

        public virtual void HandleInput(GameTime gameTime, InputState input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Back leaves this screen unless a subclass handles it otherwise; true means it was
        /// handled.
        /// </summary>
        public virtual bool HandleBack(bool force = false)
        {
            ExitScreen();
            return true;
        }

        /// <summary>
        /// Removes the screen from the stack at once, so the caller can look at or add screens
        /// right after.
        /// </summary>
        public void ExitScreen()
        {
            IsExiting = true;
            ScreenManager.RemoveScreen(this);
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when the screen exits, so work it started (a looping sound) can stop.
        /// </summary>
        public event EventHandler Exit;
    }
}

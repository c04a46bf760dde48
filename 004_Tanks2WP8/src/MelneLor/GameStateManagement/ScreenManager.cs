/*
 * Keeps a stack of game screens, where later screens sit on top, and drives them from the XNA game
 * loop. Each Update walks the stack from top to bottom, lets the first visible screen take input,
 * and tells lower screens whether a full-screen one covers them. Draw then renders the non-hidden
 * screens from bottom to top, so the top screen appears last. Screens added before Initialize are
 * activated in LoadContent and later ones as soon as they are added. Adding and removing both
 * switch the touch gestures to those of the top screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using MelneLor.Controls;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Misc;

namespace MelneLor.GameStateManagement
{
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// Set once base initialization is done; it decides whether AddScreen and RemoveScreen
        /// activate and unload screens at once or leave activation to LoadContent.
        /// </summary>
        private bool _isInitialized;
        private readonly List<GameScreen> _screens = new List<GameScreen>();
        /// <summary>
        /// Working copy of the stack walked during Update, so screens can add or remove screens
        /// while they are being updated.
        /// </summary>
        private readonly List<GameScreen> _tempScreensList = new List<GameScreen>();
        private readonly InputState _input = new InputState();

        public ScreenManager(Game game, ResolutionProvider resolutionProvider)
            : base(game)
        {
            ResolutionProvider = resolutionProvider;
            // No gestures are read until a screen is added and supplies its own.
            TouchPanel.EnabledGestures = GestureType.None;
            // The static Instance points at the most recently constructed manager.
            Instance = this;
        }

        public static ScreenManager Instance { get; private set; }

        public SpriteBatch SpriteBatch { get; set; }
        public RasterizerState RasterizerState { get; set; }

        public bool TraceEnabled { get; set; }

        /// <summary>
        /// Records the thread that last ran Update or Draw.
        /// </summary>
        public int UiThreadId { get; private set; }

        public Texture2D BlankTexture { get; private set; }

        public ResolutionProvider ResolutionProvider { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            _isInitialized = true;
        }

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            SpriteBatch = new SpriteBatch(GraphicsDevice);

            // Scissor testing is enabled, so batches that use this state are clipped to the
            // device's scissor rectangle.
            RasterizerState = new RasterizerState
            {
                CullMode = CullMode.CullCounterClockwiseFace,
                ScissorTestEnable = true
            };

            BlankTexture = content.Load<Texture2D>("blank");
            // Screens added before content was loaded are activated here, once the shared sprite
            // batch and blank texture exist.
            foreach (GameScreen screen in _screens)
            {
                screen.Activate(false);
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in _screens)
            {
                screen.Unload();
            }
        }

        public override void Update(GameTime gameTime)
        {
            UiThreadId = Environment.CurrentManagedThreadId;

            try
            {
                if (Game.IsActive)
                {
                    _input.Update();

                    // RemoveScreen also deletes from this copy, so a screen removed partway
                    // through the walk is not updated afterwards.
                    _tempScreensList.Clear();

                    foreach (GameScreen screen in _screens)
                    {
                        _tempScreensList.Add(screen);
                    }

                    bool hasAlreadyHandledInput = !Game.IsActive;
                    bool isCoveredByOtherScreen = false;

                    // Popping from the end updates the top screen first. Example: with the stack
                    // [game, pause popup], the popup is updated uncovered with input not yet
                    // handled, so it takes the input; because it is a popup, game is then updated
                    // still uncovered but with input already handled.
                    while (_tempScreensList.Count > 0)
                    {
                        GameScreen screen = _tempScreensList[_tempScreensList.Count - 1];
                        _tempScreensList.RemoveAt(_tempScreensList.Count - 1);

                        screen.Update(gameTime, hasAlreadyHandledInput, isCoveredByOtherScreen);

                        if (screen.ScreenState == ScreenState.TransitionOn ||
                            screen.ScreenState == ScreenState.Active)
                        {
                            if (!hasAlreadyHandledInput)
                            {
                                screen.HandleInput(gameTime, _input);
                                hasAlreadyHandledInput = true;
                            }

                            // Only a non-popup screen hides the screens beneath it; popups leave
                            // lower screens uncovered.
                            if (!screen.IsPopup)
                                isCoveredByOtherScreen = true;
                        }
                    }

                    if (TraceEnabled)
                        TraceScreens();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown so it still reaches the game loop.
                Logger.Instance.LogUnexpectedException("ScreenManager.Update", e);
                throw;
            }
        }

        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in _screens)
            {
                screenNames.Add(screen.GetType().Name);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            UiThreadId = Environment.CurrentManagedThreadId;

            try
            {
                if (Game.IsActive)
                {
                    // The ToList snapshot lets a screen's Draw change the stack; screens are drawn
                    // from bottom to top.
                    foreach (GameScreen screen in _screens.ToList())
                    {
                        if (screen.ScreenState == ScreenState.Hidden)
                            continue;

                        screen.Draw(gameTime);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogUnexpectedException("ScreenManager.Draw", e);
                throw;
            }
        }

        /// <summary>
        /// Passes a back request to the topmost non-hidden screen and returns that screen's answer.
        /// With exactly one screen, or with no visible screen, it returns false.
        /// </summary>
        public bool HandleBack(bool force)
        {
            GameScreen lastScreen = null;

            if (_screens.Count == 1)
            {
                return false;
            }

            foreach (GameScreen screen in _screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                {
                    continue;
                }

                lastScreen = screen;
            }

            return lastScreen != null && lastScreen.HandleBack(force);
        }

        /// <summary>
        /// Attaches the screen to this manager, clears any earlier exit flag and pushes it on top;
        /// its gestures become the active ones.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;
            screen.ResolutionProvider = ResolutionProvider;

            if (_isInitialized)
                screen.Activate(false);

            _screens.Add(screen);

            TouchPanel.EnabledGestures = screen.EnabledGestures;
        }

        /// <summary>
        /// Unloads only after initialization, mirroring AddScreen. Gestures fall back to those of
        /// the new top screen; if the stack is now empty they stay as they were.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (_isInitialized)
                screen.Unload();

            _screens.Remove(screen);
            _tempScreensList.Remove(screen);

            if (_screens.Count > 0)
                TouchPanel.EnabledGestures = _screens[_screens.Count - 1].EnabledGestures;
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while screens are added or removed.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return _screens.ToArray();
        }

        /// <summary>
        /// Covers the viewport with black at the given opacity: alpha 0.5 gives half-transparent
        /// black, 0 draws nothing visible and 1 is solid. It applies the resolution provider's
        /// device scale matrix. It calls Begin itself, so it must not be called while SpriteBatch
        /// is already between Begin and End.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise, null, ResolutionProvider.DeviceScaleMatrix);
            
            SpriteBatch.Draw(BlankTexture, GraphicsDevice.Viewport.Bounds, Color.Black * alpha);
            
            SpriteBatch.End();
        }

        public void Deactivate()
        {
            
        }

        public bool Activate(bool instancePreserved)
        {
            return false;
        }
    }
}

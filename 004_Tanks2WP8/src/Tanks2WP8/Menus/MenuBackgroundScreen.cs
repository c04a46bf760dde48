/*
 * Draws the backdrop shared by all menu screens and owns the stack of MenuScreens used for
 * navigation. AddScreen pushes a screen and slides the previous one off to the left, while the
 * foreground and mountain layers shift by one parallax step each. HandleBack pops a screen and
 * plays the reverse slide, or clears the whole stack when forced. Layer offsets are computed from
 * the stack depth, so each depth has a fixed backdrop position. Update moves drifting clouds and a
 * news ticker, whose text comes from a background fetch started in the constructor when online.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Controls;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Networking;
using Tanks2WP8.Platform;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using MelneLor.Sounds;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Menus
{
    public class MenuBackgroundScreen : ControlBasedScreen
    {
        /// <summary>
        /// The top of the stack is the current menu. At depth d (Count − 1), the foreground offset
        /// is −d × _foregroundScrollStep.
        /// </summary>
        private readonly Stack<MenuScreen> _screens = new Stack<MenuScreen>();
        private readonly NineGrid _newsContainer;
        private readonly TextBlock _newsTicker;
        private readonly SpriteControl _mountains;
        private readonly SpriteControl _foreground;
        private readonly SpriteControl _tank;
        private readonly List<SpriteControl> _clouds;
        private readonly int _foregroundScrollStep;
        private readonly int _mountainScrollStep;
        private readonly int _menuScrollStep;
        private readonly FastRandom _random = new FastRandom();
        private readonly TimeSpan _animationTime = TimeSpan.FromSeconds(0.4);
        /// <summary>
        /// Stays null when offline. It is cleared after its result is shown, so the ticker text is
        /// set only once.
        /// </summary>
        private Task<string> _newsTask;

        public MenuBackgroundScreen()
        {
            if (PlatformDependencies.Networking.IsOnline)
            {
                // Runs on the thread pool. Update polls IsCompleted instead of waiting, so frames
                // are never blocked by the network.
                _newsTask = Task.Run(() => NetworkOperations.FetchNews());
            }

            var sheet = SpriteSheet.GetSheet("Menus");
            var background = new StretchedSprite(this, SpriteSheet.GetSheet("Loading"), "MenuBackground") { WidthInVixels = ResolutionProvider.SizeInVixels.X };

            _mountains = new SpriteControl(this, null, sheet.GetSprite("MenuMidground"));
            _foreground = new SpriteControl(this, null, sheet.GetSprite("MenuForeground"));
            // The foreground's bottom edge sits 35 vixels above the screen bottom. The mountains'
            // bottom edge overlaps 32 vixels into the foreground's top.
            _foreground.RelativePositionInVixels = new Vector2(0, -35 + ResolutionProvider.SizeInVixels.Y - _foreground.HeightInVixels);
            _mountains.RelativePositionInVixels = new Vector2(0, 32 + _foreground.RelativePositionInVixels.Y - _mountains.HeightInVixels);

            // A child of the foreground, so it scrolls with that layer. It starts invisible, 300
            // vixels above the foreground's top. It is right-aligned in landscape and placed at x
            // = 300 otherwise.
            _tank = new SpriteControl(this, _foreground, sheet.GetSprite("Tank"));
            _tank.Opacity = 0;
            float tankXPosition = ResolutionProvider.AspectRatio > 1
                                      ? ResolutionProvider.SizeInVixels.X - _tank.WidthInVixels
                                      : 300;
            _tank.RelativePositionInVixels = new Vector2(tankXPosition, -300);
            // Half of the foreground's overflow beyond the screen width, so depth 2 reaches the
            // foreground's right end. For example, 2400 wide on a 1280 screen gives 560 per step
            // and 1120 at depth 2. The mountains move half as far per step, which gives the
            // parallax effect, and menus move a full screen width.
            _foregroundScrollStep = ((int)_foreground.WidthInVixels - (int)ResolutionProvider.SizeInVixels.X) / 2;
            _mountainScrollStep = _foregroundScrollStep / 2;
            _menuScrollStep = (int)ResolutionProvider.SizeInVixels.X;

            float tankScrollX = ResolutionProvider.AspectRatio > 1
                                    ? ResolutionProvider.SizeInVixels.X / 3
                                    : 500;
            // Starts tankScrollX vixels to the right and drives left into place over 3 s, fading
            // in over the first second.
            var tankAnimation = new ControlPositionAnimation(_tank, TimeSpan.FromSeconds(3), new Vector2(tankScrollX, 0), Vector2.Zero);
            tankAnimation.Delay = TimeSpan.FromSeconds(0.7);
            tankAnimation.Start();
            var tankFadeInAnimation = new ControlOpacityAnimation(_tank, TimeSpan.FromSeconds(1), 0, 1);
            tankFadeInAnimation.Delay = TimeSpan.FromSeconds(0.7);
            tankFadeInAnimation.Start();

            _clouds = new List<SpriteControl>();
            float xPosition = -100 + _random.Next(0, 100);
            float yPosition = _random.Next(0, 100);
            // Places up to 50 clouds left to right, each 200 to 500 vixels after the previous one.
            // The loop stops early once a cloud passes the foreground's width plus its own width.
            for (int i = 0; i < 50; ++i)
            {
                var cloud = new SpriteControl(this, _mountains, sheet.GetSprite("Cloud" + _random.Next(1, 4) + "v"));
                // Tag holds the cloud's horizontal speed, 30 to 80 vixels per second with a random
                // sign, which Update applies and flips.
                cloud.Tag = (float)(30 + _random.NextDouble() * 50) * (_random.NextDouble() > 0.5 ? 1 : -1);

                xPosition += _random.Next(200, 500);
                // y falls between −50 and the mountains' top. The cloud is a child of the
                // mountains, so screen coordinates are converted by subtracting the mountains'
                // position, and clouds scroll with that layer.
                yPosition = -50 + _random.Next(0, (int)_mountains.RelativePositionInVixels.Y);
                cloud.RelativePositionInVixels = new Vector2(xPosition - _mountains.RelativePositionInVixels.X, yPosition - _mountains.RelativePositionInVixels.Y);
                cloud.Scale = 0.8f + (float)(_random.NextDouble() * 0.3f);
                _clouds.Add(cloud);
                cloud.Opacity = 0;
                var fadeInAnimation = new ControlOpacityAnimation(cloud, TimeSpan.FromSeconds(1.5), 0, 1);
                fadeInAnimation.Delay = TimeSpan.FromSeconds(0.2f);
                fadeInAnimation.Start();

                if (xPosition > _foreground.WidthInVixels + cloud.WidthInVixels) break;
            }

            _newsContainer = new NineGrid(this, null, sheet.GetSprite("NewsContainer"));
            // News bar along the screen bottom, widened by 10 and shifted 5 left so it overhangs
            // both sides.
            _newsContainer.RelativePositionInVixels = new Vector2(-5, ResolutionProvider.SizeInVixels.Y - _newsContainer.HeightInVixels);
            _newsContainer.WidthInVixels = ResolutionProvider.SizeInVixels.X + 10;

            _newsTicker = new TextBlock(this, _newsContainer, string.Empty, FontSize.Small, UIConstants.TextColor);
            // The ticker starts just past the container's right edge, centred vertically plus 15
            // vixels.
            _newsTicker.RelativePositionInVixels = new Vector2(_newsContainer.WidthInVixels, 15 + _newsContainer.HeightInVixels / 2 - _newsTicker.HeightInVixels / 2);

            var maskLeft = new NineGrid(this, _newsContainer, sheet.GetSprite("NewsContainerMask"));
            maskLeft.WidthInVixels = _newsContainer.WidthInVixels;
            // Full-width mask, centred horizontally and bottom-aligned inside the news container.
            maskLeft.RelativePositionInVixels = new Vector2(_newsContainer.WidthInVixels / 2 - maskLeft.WidthInVixels / 2, _newsContainer.HeightInVixels - maskLeft.HeightInVixels);

            var menuHeader = new MenuHeaderControl(this);
        }

        public void AddScreen(MenuScreen menuScreen)
        {
            // The screen is registered with the ScreenManager first. The first push has no
            // previous screen, so it plays no animation and no sound.
            ScreenManager.AddScreen(menuScreen);
            if (_screens.Count > 0)
            {
                var oldScreen = _screens.Peek();
                oldScreen.OnLeavingScreen();
                // Count is still the old depth + 1 here. For example, pushing onto a single screen
                // moves the foreground from 0 to −1 step and the mountains from 0 to −1 half-step.
                var animation = new AnimationGroup(
                    new ControlPositionAnimation(oldScreen.RootControl,
                                                 _animationTime,
                                                 Vector2.Zero,
                                                 new Vector2(-_menuScrollStep, 0)),
                    new ControlPositionAnimation(menuScreen.RootControl,
                                                 _animationTime,
                                                 new Vector2(_menuScrollStep, 0),
                                                 Vector2.Zero),
                     new ControlPositionAnimation(_foreground,
                                                 _animationTime,
                                                 new Vector2(-_foregroundScrollStep * (_screens.Count - 1), 0),
                                                 new Vector2(-_foregroundScrollStep * _screens.Count, 0)),
                     new ControlPositionAnimation(_mountains,
                                                  _animationTime,
                                                  new Vector2(-_mountainScrollStep * (_screens.Count - 1), 0),
                                                  new Vector2(-_mountainScrollStep * _screens.Count, 0)));
                animation.Start();
                SoundManager.Instance.PlayEffect("NavigateIn");
            }
            _screens.Push(menuScreen);

            // Called after the push, so the new screen is already on top when it sets itself up.
            menuScreen.OnScreenShown();
        }

        /// <summary>
        /// Returns true only when it moved back one level. Forced mode pops and removes every
        /// screen and returns false. With one or no screens it does nothing and returns false,
        /// keeping the root in place.
        /// </summary>
        public bool HandleBack(bool force, bool animate)
        {
            if (force)
            {
                while (_screens.Count > 0)
                {
                    var screen = _screens.Pop();
                    screen.OnLeavingScreen();
                    ScreenManager.RemoveScreen(screen);
                }
                return false;
            }

            if (_screens.Count > 1)
            {
                var oldScreen = _screens.Pop();
                oldScreen.OnLeavingScreen();
                if (_screens.Count > 0)
                {
                    var newScreen = _screens.Peek();
                    if (animate)
                    {
                        // Count is now the new depth + 1. For example, going back from three
                        // screens moves the foreground from −2 steps to −1 step while the old
                        // screen slides off to the right.
                        var animation = new AnimationGroup(
                            new ControlPositionAnimation(newScreen.RootControl,
                                                         _animationTime,
                                                         new Vector2(-_menuScrollStep, 0),
                                                         Vector2.Zero),
                            new ControlPositionAnimation(oldScreen.RootControl,
                                                         _animationTime,
                                                         Vector2.Zero,
                                                         new Vector2(_menuScrollStep, 0)),
                            new ControlPositionAnimation(_foreground,
                                                         _animationTime,
                                                         new Vector2(-_foregroundScrollStep * _screens.Count, 0),
                                                         new Vector2(-_foregroundScrollStep * (_screens.Count - 1), 0)),
                            new ControlPositionAnimation(_mountains,
                                                         _animationTime,
                                                         new Vector2(-_mountainScrollStep * _screens.Count, 0),
                                                         new Vector2(-_mountainScrollStep * (_screens.Count - 1), 0)));
                        // The old screen is removed only when the slide finishes, so it stays
                        // drawn while leaving. The revealed screen is told it is shown afterwards.
                        animation.Complete += (s, e) =>
                                              {
                                                  ScreenManager.RemoveScreen(oldScreen);
                                                  newScreen.OnScreenShown();
                                              };
                        animation.Start();
                    }
                    else
                    {
                        // Without animation, the final offsets of the animated branch are applied
                        // at once.
                        newScreen.RootControl.ScrollOffsetInVixels = Vector2.Zero;
                        oldScreen.RootControl.ScrollOffsetInVixels = new Vector2(_menuScrollStep, 0);
                        _foreground.ScrollOffsetInVixels = new Vector2(-_foregroundScrollStep * (_screens.Count - 1), 0);
                        _mountains.ScrollOffsetInVixels = new Vector2(-_mountainScrollStep * (_screens.Count - 1), 0);
                        ScreenManager.RemoveScreen(oldScreen);
                        newScreen.OnScreenShown();
                    }
                    SoundManager.Instance.PlayEffect("NavigateOut");
                    return true;
                }
            }

            return false;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (_newsTask != null && _newsTask.IsCompleted)
            {
                // The fetched text is split on '/'. Only the first two parts are used, and a
                // single part is shown twice. Four segments joined by 10 spaces form one pass, and
                // the ticker restarts from the right edge.
                var split = _newsTask.Result.Split(new[] { '/' });
                var text = split[0];
                var text2 = text;
                if (split.Length > 1)
                {
                    text2 = split[1];
                }
                var spaces = new string(' ', 10);
                _newsTicker.Text = text + spaces + text2 + spaces + text + spaces + text2;
                _newsTicker.RelativePositionInVixels = new Vector2(_newsContainer.WidthInVixels, _newsTicker.RelativePositionInVixels.Y);
                _newsTask = null;
            }

            foreach (var cloud in _clouds)
            {
                // Moves by Tag × elapsed seconds, so a positive Tag drifts left; for example, 50
                // at 0.016 s moves 0.8 vixels. The direction flips once a cloud is more than its
                // own width beyond either edge of the mountains, so clouds bounce between the
                // edges and are never removed.
                cloud.RelativePositionInVixels -= new Vector2((float)(cloud.Tag) * (float)gameTime.ElapsedGameTime.TotalSeconds, 0);
                if (cloud.RelativePositionInVixels.X + cloud.WidthInVixels < -cloud.WidthInVixels || cloud.RelativePositionInVixels.X > _mountains.WidthInVixels + cloud.WidthInVixels)
                    cloud.Tag = -1f * (float)cloud.Tag;
            }

            // Scrolls left at 170 vixels per second. Once the text's right end passes the
            // container's left edge, it wraps back to the right edge.
            const int newsTickerSpeed = 170;
            _newsTicker.RelativePositionInVixels -=
                new Vector2(newsTickerSpeed * (float) gameTime.ElapsedGameTime.TotalSeconds, 0);
            if (_newsTicker.RelativePositionInVixels.X + _newsTicker.WidthInVixels < 0)
                _newsTicker.RelativePositionInVixels = new Vector2(_newsContainer.WidthInVixels,
                                                                   _newsTicker.RelativePositionInVixels.Y);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Clears to black before the controls draw, so areas no sprite covers show black.
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}

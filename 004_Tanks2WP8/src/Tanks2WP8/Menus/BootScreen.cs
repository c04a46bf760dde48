/*
 * Shows the loading screen: a layered background, a logo and spinner that fade in, and a news
 * panel at the bottom. The loader polls two flags. ReadyToLoadMore becomes true once a frame has
 * been drawn. IsFinishedAnimating starts the fade-out of the logo and spinner the first time it is
 * read, then reports true once that fade completes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Animations;
using MelneLor.Controls;
using System;
using Tanks2WP8.Core.Controls;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Menus
{
    public class BootScreen : ControlBasedScreen
    {
        public BootScreen () : base()
        {
            SpriteSheet loadingSheet = SpriteSheet.GetSheet("Loading");
            
            var background = new StretchedSprite(this, loadingSheet, "MenuBackground");
            background.WidthInVixels = ResolutionProvider.SizeInVixels.X;
            var foreground = new SpriteControl(this, null, loadingSheet.GetSprite("MenuMidground"));
            var foregrond2 = new SpriteControl(this, null, loadingSheet.GetSprite("MenuForeground"));
            // The front layer sits 35 vixels above the bottom edge, and the midground is placed so
            // it overlaps the top of that layer by 32 vixels.
            foregrond2.RelativePositionInVixels = new Vector2(0, -35 + ResolutionProvider.SizeInVixels.Y - foregrond2.HeightInVixels);
            foreground.RelativePositionInVixels = new Vector2(0, 32
                + foregrond2.RelativePositionInVixels.Y - foreground.HeightInVixels);

            _logo = new SpriteControl(this, null, loadingSheet.GetSprite("Logo"));
            _logo.RelativePositionInVixels = new Vector2(ResolutionProvider.SizeInVixels.X/2 - _logo.WidthInVixels / 2,
                1314);

            // On landscape ratios the logo is raised 5 vixels and tilted by π/200 radians, about
            // 0.9 degrees.
            if (ResolutionProvider.AspectRatio > 1)
            {
                _logo.RelativePositionInVixels -= new Vector2(0, 5);
                _logo.Angle = MathHelper.Pi / 200;
            }

            new ControlOpacityAnimation(_logo, TimeSpan.FromSeconds(1), 0, 1).Start();

            _spinner = new SpinnerControl(this, null, true);

            _spinner.RelativePositionInVixels = new Vector2(
                ResolutionProvider.SizeInVixels.X / 2 - _spinner.WidthInVixels / 2,
                220);

            new ControlOpacityAnimation(_spinner, TimeSpan.FromSeconds(1), 0, 1).Start();

            var newsContainer = new NineGrid(this, null, loadingSheet.GetSprite("NewsContainer"));
            // The panel is 10 vixels wider than the screen and starts at −5, so it overhangs each
            // side by 5 and rests on the bottom edge.
            newsContainer.RelativePositionInVixels = new Vector2(-5, ResolutionProvider.SizeInVixels.Y - newsContainer.HeightInVixels);
            newsContainer.WidthInVixels = ResolutionProvider.SizeInVixels.X + 10;
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);

            // Set after base.Draw, so loading continues only once at least one full frame of this
            // screen has been drawn.
            ReadyToLoadMore = true;
        }

        public bool IsFinishedAnimating
        {
            // The first read starts the 0.5 s fade-out as a side effect, so the caller polls this
            // getter until it returns true.
            get
            {
                if (!_startedFinalAnimation)
                {
                    _startedFinalAnimation = true;
                    var animation = new AnimationGroup(
                        new ControlOpacityAnimation(_spinner, TimeSpan.FromSeconds(0.5), 1, 0),
                        new ControlOpacityAnimation(_logo, TimeSpan.FromSeconds(0.5), 1, 0));
                    animation.Complete += delegate
                    {
                        _isFinishedAnimating = true;
                    };
                    animation.Start();
                }
                return _isFinishedAnimating;
            }
        }

        public bool ReadyToLoadMore { get; set; }

        private bool _isFinishedAnimating = false;
        private bool _startedFinalAnimation = false;

        private SpinnerControl _spinner;
        private SpriteControl _logo;
    }
}

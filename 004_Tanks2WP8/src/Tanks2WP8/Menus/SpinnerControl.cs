/*
 * A control that shows a single spinner sprite, sized to that sprite, and turns it in 15-degree
 * steps as time passes. The large variant uses the loading sheet; the default uses the game-list
 * icon.
 */
using Microsoft.Xna.Framework;
using MelneLor.Controls;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.Menus
{
    public class SpinnerControl : Control
    {
        /// <summary>
        /// The angle of the next step. It starts at 15° and grows by 15° each time _angle passes
        /// it.
        /// </summary>
        private float _nextAngle = MathHelper.ToRadians(15);
        private float _angle;

        public SpinnerControl(ControlBasedScreen parentScreen, Control parentControl, bool large = false)
            : base(parentScreen, parentControl)
        {
            var spinner = new SpriteControl(
                parentScreen,
                this,
                (large) ? SpriteSheet.GetSheet("Loading").GetSprite("SpinnerBgLarge") : SpriteSheet.GetSheet("GameList").GetSprite("LoadingIcon"));

            spinner.Updated += (s, e) =>
                                   {
                                       // _angle advances 5 radians per second. A 15° step (about
                                       // 0.262 rad) is passed roughly every 0.052 s, about 19
                                       // steps a second. Only one step is taken per update,
                                       // however far _angle has moved past the threshold.
                                       _angle += 5 * (float) e.ElapsedGameTime.TotalSeconds;
                                       if (_angle > _nextAngle)
                                       {
                                           spinner.Angle = _nextAngle;
                                           _nextAngle += MathHelper.ToRadians(15);
                                       }
                                   };
            // Takes on the sprite's size, so parents can lay out the spinner by its actual
            // dimensions.
            WidthInVixels = spinner.WidthInVixels;
            HeightInVixels = spinner.HeightInVixels;
        }
    }
}

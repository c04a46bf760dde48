/*
 * A row of five clickable star sprites that sets and shows a whole-number rating from 0 to 5. Each
 * star keeps its 1-based position in Tag, and clicking a star sets Rating to that position. The
 * Rating setter clamps the value and recolors the stars, and the control sizes itself to fit the
 * row it lays out.
 */
namespace Tanks2WP8.GameUI
{
    using Core.Animations;
    using Core.Sprites;
    using Menus;
    using Microsoft.Xna.Framework;
    using MelneLor.Controls;
    using MelneLor.Misc;
    using System;
    using System.Collections.Generic;

    public class RatingControl : Control
    {
        #region Fields

        private int _rating;
        private readonly List<SpriteControl> _stars;

        #endregion

        #region Constructors

        public RatingControl(ControlBasedScreen parentScreen, Control parentControl) : base(parentScreen, parentControl)
        {
            _stars = new List<SpriteControl>();
            var x = 0f;
            var height = 0f;
            for (var i = 0; i < 5; i++)
            {
                var star = new SpriteControl(parentScreen, this, SpriteSheet.GetSheet("Popover").GetSprite("GameOverStar"));
                // Every star but the first gets a 20-vixel gap before it. With star width w, star
                // i starts at i*(w+20), so the final width is 5w+80.
                x += i != 0 ? 20 : 0;
                star.RelativePositionInVixels = new Vector2(x, 0);
                star.Tag = i + 1;
                // star is declared inside the loop, so each lambda captures its own star and its
                // own Tag.
                star.Clicked += (s, e) => Rating = Convert.ToInt32(star.Tag);
                star.IsButton = true;
                x += star.WidthInVixels;
                height = star.HeightInVixels;
                _stars.Add(star);
            }
            WidthInVixels = x;
            HeightInVixels = height;
            Rating = 0;
        }

        #endregion

        #region Public Properties

        public int Rating
        {
            get
            {
                return _rating;
            }
            set
            {
                _rating = MathHelper.Clamp(value, 0, 5);
                for (var i = 0; i < _stars.Count; i++)
                {
                    // Stars up to the rating are gold and the rest are white. For example, rating
                    // 3 turns indexes 0 to 2 gold and 3 to 4 white, and rating 0 leaves all of
                    // them white.
                    _stars[i].Color = i + 1 > _rating ? Color.White : Color.Gold;
                }
            }
        }

        #endregion
    }
}

/*
 * Draws one sprite as a nine-slice: four corners at fixed size, four edges stretched along one
 * axis and the centre stretched along both. The corner size is GridRatio of the sprite's
 * dimensions, and the width and height getters never report less than twice that corner size in
 * vixels, so corners cannot overlap. The sprite's natural size in vixels is captured at
 * construction as the base for that minimum.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tanks2WP8.Core.Sprites;

namespace MelneLor.Controls
{
    public sealed class NineGrid : Control
    {
        /// <summary>
        /// Natural sprite size in vixels, fixed at construction; used only for the minimum size.
        /// </summary>
        readonly float _width;
        readonly float _height;
        readonly Sprite _sprite;
        public NineGrid(ControlBasedScreen screen, Control parent, Sprite sprite)
            : base(screen, parent)
        {
            _sprite = sprite;
            WidthInVixels = ResolutionProvider.PixelToVixel(_sprite.WidthInPixels);
            HeightInVixels = ResolutionProvider.PixelToVixel(_sprite.HeightInPixels);
            // GridRatio is still 0 here, so the getters return the stored sizes without clamping.
            _width = WidthInVixels;
            _height = HeightInVixels;
            Color = Color.White;
            // With 0.3, each corner takes 30% of the sprite's width and height, leaving 40% for
            // the stretched middle.
            GridRatio = 0.3f;
        }

        public override float WidthInVixels
        {
            get
            {
                // Setters store any value, but reads are clamped: natural width 100 vixels and
                // ratio 0.3 give a minimum of 60, so setting 40 reads back as 60.
                return base.WidthInVixels >= (2*GridRatio*ActualWidthInVixels) ? base.WidthInVixels : (2*GridRatio*ActualWidthInVixels);
            }
            set { base.WidthInVixels = value; }
        }

        public override float HeightInVixels
        {
            get { return base.HeightInVixels >= (2 * GridRatio * ActualHeightInVixels) ? base.HeightInVixels : (2 * GridRatio * ActualHeightInVixels); }
            set { base.HeightInVixels = value; }
        }

        public float ActualWidthInVixels { get { return _width; } }
        public float ActualHeightInVixels { get { return _height; } }

        public float GridRatio { get; set; }

        protected override void Draw (GameTime gameTime)
        {
            SpriteBatch batch = GameScreen.ScreenManager.SpriteBatch;
            var measuredWidth = (int) ResolutionProvider.VixelToPixel(WidthInVixels);
            var measuredHeight = (int) ResolutionProvider.VixelToPixel(HeightInVixels);

            // Corner size in sprite pixels, truncated: a 100 px sprite with ratio 0.3 gives 30.
            var gridCornerWidth = (int) (GridRatio*_sprite.WidthInPixels);
            var gridCornerHeight = (int) (GridRatio*_sprite.HeightInPixels);

            // Stretched extents clamp at 0: a 200 px tall control with 30 px corners leaves 140
            // for the middle row.
            var gridHeight = Math.Max(0, measuredHeight - (2*gridCornerHeight));
            var gridWidth = Math.Max(0, measuredWidth - (2*gridCornerWidth));

            // Columns are drawn left, middle, then right; within each, top corner, stretched edge,
            // bottom corner, with y reset at each column start.
            int y = AbsoluteBoundsInPixels.Y;
            int x = AbsoluteBoundsInPixels.X;
            _sprite.Draw(batch, gameTime, new Rectangle(x, y, gridCornerWidth, gridCornerHeight),
                         new Rectangle(0, 0, gridCornerWidth, gridCornerHeight), Color*Opacity);
            y += gridCornerHeight;
            // The source strip between the top and bottom corners is stretched to gridHeight.
            _sprite.Draw(batch, gameTime, new Rectangle(x, y, gridCornerWidth, gridHeight),
                         new Rectangle(0, gridCornerHeight, gridCornerWidth, _sprite.HeightInPixels - (2*gridCornerHeight)), Color*Opacity);
            y += gridHeight;
            _sprite.Draw(batch, gameTime, new Rectangle(x, y, gridCornerWidth, gridCornerHeight),
                         new Rectangle(0, _sprite.HeightInPixels - gridCornerHeight, gridCornerWidth, gridCornerHeight), Color*Opacity);
            x += gridCornerWidth;
            y = AbsoluteBoundsInPixels.Y;
            _sprite.Draw(batch, gameTime, new Rectangle(x, y, gridWidth, gridCornerHeight),
                         new Rectangle(gridCornerWidth, 0, _sprite.WidthInPixels - (2*gridCornerWidth), gridCornerHeight),
                         Color*Opacity);
            y += gridCornerHeight;
            _sprite.Draw(batch, gameTime, new Rectangle(x, y, gridWidth, gridHeight),
                         new Rectangle(gridCornerWidth, gridCornerHeight, _sprite.WidthInPixels - (2*gridCornerWidth),
                                       _sprite.HeightInPixels - (2*gridCornerHeight)), Color*Opacity);
            y += gridHeight;
            _sprite.Draw(batch, gameTime, new Rectangle(x, y, gridWidth, gridCornerHeight),
                         new Rectangle(gridCornerWidth, _sprite.HeightInPixels - gridCornerHeight,
                                       _sprite.WidthInPixels - (2*gridCornerWidth), gridCornerHeight), Color*Opacity);

            x += gridWidth;
            y = AbsoluteBoundsInPixels.Y;
            // The source x works out to the sprite width minus one corner width, which is its
            // right column.
            _sprite.Draw(batch, gameTime, new Rectangle(x , y, gridCornerWidth, gridCornerHeight),
                         new Rectangle(gridCornerWidth + _sprite.WidthInPixels - (2*gridCornerWidth), 0, gridCornerWidth, gridCornerHeight),
                         Color*Opacity);
            y += gridCornerHeight;
            _sprite.Draw(batch, gameTime, new Rectangle(x , y, gridCornerWidth, gridHeight),
                         new Rectangle(gridCornerWidth + _sprite.WidthInPixels - (2*gridCornerWidth), gridCornerHeight,
                                       gridCornerWidth, _sprite.HeightInPixels - (2*gridCornerHeight)), Color*Opacity);
            y += gridHeight;
            _sprite.Draw(batch, gameTime, new Rectangle(x , y, gridCornerWidth, gridCornerHeight),
                         new Rectangle(gridCornerWidth + _sprite.WidthInPixels - (2*gridCornerWidth), _sprite.HeightInPixels - gridCornerHeight,
                                       gridCornerWidth, gridCornerHeight), Color*Opacity);

            base.Draw(gameTime);
        }
    }
}

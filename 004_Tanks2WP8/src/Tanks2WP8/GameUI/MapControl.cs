/*
 * Draws a horizontally scrollable tile map with fixed top and bottom gutters and a left gutter
 * that centres the map when the control is wider than it. Each visible column is drawn with its
 * base, detail, top and cliff sprites, including two extra rows above and below and columns beyond
 * the map edges, which fade when off-map columns are in view. Cell positions are converted between
 * map coordinates, vixels and on-screen pixel rectangles. If an overlay delegate is set,
 * MapUtilities draws it over the tiles before child controls are drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Controls;
using Tanks2WP8.Core.Sprites;
using Tanks2Engine.Maps;
using Tanks2WP8.Maps;
using Tanks2WP8.Menus;

namespace Tanks2WP8.GameUI
{ 
    public class MapControl : Control
    {
        /// <summary>
        /// Every cell position and rectangle is computed from this pixel size, which is reduced by
        /// SpriteSheet.SpriteFudgeFactor, so cell positions are not plain conversions of
        /// TileSizeInVixels.
        /// </summary>
        private readonly int _tileSizeInPixels;
        public const float TileSizeInVixels = 108;

        private readonly int _topGutterInPixels;
        private const float TopGutterInVixels = 150;

        private readonly int _bottomGutterInPixels;
        private const float BottomGutterInVixels = 150;

        /// <summary>
        /// Both gutter values are recomputed only in the WidthInVixels setter and stay zero until
        /// it is first set.
        /// </summary>
        private float _leftGutterInVixels;
        private float _leftGutterInPixels;

        private float _width;

        private readonly MapUI _map; 
        
        public MapControl(ControlBasedScreen screen, Control parentControl, MapUI map) : base(screen, parentControl)
        {
            _map = map;
            _tileSizeInPixels = (int)ResolutionProvider.VixelToPixel(TileSizeInVixels) - SpriteSheet.SpriteFudgeFactor;

            _topGutterInPixels = (int)ResolutionProvider.VixelToPixel(TopGutterInVixels);
            _bottomGutterInPixels = (int) ResolutionProvider.VixelToPixel(BottomGutterInVixels);

            // The scroll area spans the tiles plus both gutters; e.g. a 10×8 map gives 1080 by
            // 864+300 = 1164 vixels.
            ScrollableSizeInVixels = new Vector2(TileSizeInVixels * _map.Width, TileSizeInVixels * _map.Height + TopGutterInVixels + BottomGutterInVixels);
            IsHorizontalScrollEnabled = true;
        }

        public int MapWidth
        {
            get { return _map.Width; }
        }

        public int MapHeight
        {
            get { return _map.Height; }
        }

        public override float WidthInVixels
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                // The left gutter is half the spare width and is never negative; e.g. a width of
                // 1280 with a 10-wide map (1080) gives 100.
                _leftGutterInVixels = Math.Max(0, (_width - ScrollableSizeInVixels.X) / 2);
                _leftGutterInPixels = ResolutionProvider.VixelToPixel(_leftGutterInVixels);
            }
        }

        public MapUtilities.GetCellColor OverlayDelegate { get; set; }

        public void PositionControl(Control control, MapPosition pos, int width, int height)
        {
            // Sizes the control to span width×height cells starting at the given cell.
            control.RelativePositionInVixels = GetCellPositionInVixels(pos);
            control.WidthInVixels = TileSizeInVixels*width;
            control.HeightInVixels = TileSizeInVixels*height;
        }

        /// <summary>
        /// Returns the cell's on-screen rectangle, using the floored absolute position plus both
        /// gutters.
        /// </summary>
        public Rectangle GetCellRectangleInPixels(int i, int j)
        {
            return new Rectangle()
            {
                X = (int)(i * _tileSizeInPixels + Math.Floor(AbsolutePositionInPixels.X) + _leftGutterInPixels), 
                Y = (int)(_topGutterInPixels + j * _tileSizeInPixels + Math.Floor(AbsolutePositionInPixels.Y)),
                Width = _tileSizeInPixels,
                Height = _tileSizeInPixels
            };
        }

        protected override void Draw(GameTime gameTime)
        {
            // The first column is taken from the scroll offset, then extended left by the number
            // of tiles the gutter covers; e.g. scroll 0 and gutter 100 give -1. The last column
            // rounds up to the right edge; e.g. width 1280 gives 12.
            var xMin = (int)Math.Floor(-ScrollOffsetInVixels.X / TileSizeInVixels) - (int)Math.Ceiling(_leftGutterInVixels / TileSizeInVixels);
            var xMax = (int)Math.Ceiling((WidthInVixels - ScrollOffsetInVixels.X) / TileSizeInVixels);

            // Fading is used only when more columns than the map holds are visible; e.g. -1 to 12
            // spans 13, which exceeds 10.
            var drawMapBorders = MathHelper.Distance(xMin, xMax) > _map.Width;

            var spriteBatch = GameScreen.ScreenManager.SpriteBatch;

            for (var i = xMin; i < xMax; i++)
            {
                // Two rows past each vertical edge are drawn, so the map indexer is used with
                // indices outside the map.
                for (var j = -2; j < _map.Height + 2; j++)
                {
                    // Layers are drawn in order base, detail, top, cliffs; later ones appear on
                    // top.
                    DrawMapSprite(spriteBatch, gameTime, i, j, _map[i, j].Sprite, 1f, drawMapBorders);

                    if (_map[i, j].DetailSprite != null)
                    {
                        DrawMapSprite(spriteBatch, gameTime, i, j, _map[i, j].DetailSprite, 1f, drawMapBorders);
                    }

                    if (_map[i, j].TopSprite != null)
                    {
                        DrawMapSprite(spriteBatch, gameTime, i, j, _map[i, j].TopSprite, 1f, drawMapBorders);
                    }

                    if (_map[i, j].CliffSprites != null)
                    {
                        foreach (var sprite in _map[i, j].CliffSprites)
                        {
                            DrawMapSprite(spriteBatch, gameTime, i, j, sprite, 1f, drawMapBorders);
                        }
                    }
                }
            }

            /* Draw move/attack overlay */
            if (OverlayDelegate != null)
            {
                MapUtilities.DrawOverlay(this, OverlayDelegate);
            }

            base.Draw(gameTime);
        }

        public Vector2 GetCellPositionInVixels(MapPosition mapPosition)
        {
            // Gives a position relative to the control, using the pixel tile size converted back
            // so it matches the drawn tiles.
            return new Vector2(_leftGutterInVixels + ResolutionProvider.PixelToVixel(mapPosition.X * _tileSizeInPixels), ResolutionProvider.PixelToVixel(mapPosition.Y * _tileSizeInPixels) + TopGutterInVixels);
        }

        public bool TryConvertVixelToPosition(Vector2 positionInVixels, out MapPosition mapPosition)
        {
            mapPosition = new MapPosition();

            // The left gutter is removed in vixels and the top gutter in pixels before dividing by
            // the tile size; any result outside the map returns false.
            var positionInPixels = ResolutionProvider.VixelToPixel(positionInVixels - new Vector2(_leftGutterInVixels, 0));
            var i = (int)(positionInPixels.X / _tileSizeInPixels);
            var j = (int)((positionInPixels.Y - _topGutterInPixels) / _tileSizeInPixels);

            if (i >= 0 && i < _map.Width && j >= 0 && j < _map.Height)
            {
                mapPosition.X = i;
                mapPosition.Y = j;
                return true;
            }

            return false;
        }

        private void DrawMapSprite(SpriteBatch spriteBatch, GameTime gameTime, int i, int j, Sprite sprite, float transparency, bool drawMapBorders)
        {
            var left = i * _tileSizeInPixels;
            // Sprites are centred horizontally in the cell and bottom-aligned, so taller sprites
            // extend upward.
            var fullLeft = left + AbsolutePositionInPixels.X + _tileSizeInPixels / 2f - sprite.WidthInPixels / 2f + _leftGutterInPixels;
            var x = (int)Math.Floor(fullLeft);

            var top = _topGutterInPixels + j * _tileSizeInPixels;
            var y = (int)Math.Floor(top + AbsolutePositionInPixels.Y + _tileSizeInPixels - sprite.HeightInPixels);

            if (drawMapBorders)
            {
                if (i < 0)
                {
                    // Fade grows with distance from the map: column -1 gets 0.8 and -2 gets 0.7;
                    // column Width gets 0.8 and Width+1 gets 0.7; rows outside the map get 0.8.
                    transparency = 1 - (0.1f * ((-i) + 1));
                }
                else if (i >= _map.Width)
                {
                    transparency = 1 - (0.1f * (i - _map.Width + 2));
                }
                else if (j < 0 || j >= _map.Height)
                {
                    transparency = 0.8f;
                }
            }

            sprite.Draw(spriteBatch, gameTime, new Vector2 {X = x, Y = y},
                        Color.White * transparency);
        }
    }

}

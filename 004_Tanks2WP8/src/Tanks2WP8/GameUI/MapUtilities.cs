/*
 * Draws the move/attack overlay for a MapControl. Each cell's colour comes from the delegate and
 * is used in several passes: half-transparent red or green fills, then 6-vixel border strips on
 * each boundary between differing neighbours, then strips along the map's top and bottom edges
 * under coloured cells. A strip is dark red when a red cell touches it and dark green otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tanks2Engine.Maps;

namespace Tanks2WP8.GameUI
{
    public static class MapUtilities
    {
        /// <summary>
        /// Returns the overlay colour for cell (x, y); it is called several times per cell on each
        /// draw.
        /// </summary>
        public delegate OverlayColor GetCellColor(int x, int y);

        public static void DrawOverlay(MapControl mapControl, GetCellColor color)
        {
            var blankTexture = mapControl.GameScreen.ScreenManager.BlankTexture;
            var spriteBatch = mapControl.GameScreen.ScreenManager.SpriteBatch;

            for (var i = 0; i < mapControl.MapWidth; i++)
            {
                for (var j = 0; j < mapControl.MapHeight; j++)
                {
                    // Cells whose colour is None get no fill.
                    if (color(i, j) == OverlayColor.Red)
                    {
                        spriteBatch.Draw(blankTexture, mapControl.GetCellRectangleInPixels(i, j), Color.Red * 0.5f);
                    }
                    else if (color(i, j) == OverlayColor.Green)
                    {
                        spriteBatch.Draw(blankTexture, mapControl.GetCellRectangleInPixels(i, j), Color.Green * 0.5f);
                    }
                }
            }

            var tickWidth = mapControl.ResolutionProvider.VixelToPixel(6);

            for (var i = 0; i < mapControl.MapWidth; i++)
            {
                for (var j = 0; j < mapControl.MapHeight; j++)
                {
                    // Boundary with the cell below: a horizontal strip centred on the shared edge
                    // and extended half a tick beyond each end. A None–Green boundary comes out
                    // green.
                    if (j < mapControl.MapHeight - 1 && color(i, j) != color(i, j + 1))
                    {
                        var color2 = new Color(0, 104, 55);

                        if (color(i, j) == OverlayColor.Red || color(i, j + 1) == OverlayColor.Red)
                        {
                            color2 = new Color(130, 25, 30);
                        }

                        var r = mapControl.GetCellRectangleInPixels(i, j);
                        var r2 = new Rectangle(r.X - (int)(tickWidth / 2), r.Bottom - (int)(tickWidth / 2), r.Width + (int)tickWidth, (int)tickWidth);

                        spriteBatch.Draw(blankTexture, r2, color2);
                    }

                    // Boundary with the cell to the right: a vertical strip centred on the shared
                    // edge.
                    if (i < mapControl.MapWidth - 1 && color(i, j) != color(i + 1, j))
                    {
                        var color2 = new Color(0, 104, 55);

                        if (color(i, j) == OverlayColor.Red || color(i + 1, j) == OverlayColor.Red)
                        {
                            color2 = new Color(130, 25, 30);
                        }

                        var r = mapControl.GetCellRectangleInPixels(i, j);
                        var r2 = new Rectangle(r.Right - (int)(tickWidth / 2), r.Top - (int)(tickWidth / 2), (int)tickWidth, r.Height + (int)tickWidth);

                        spriteBatch.Draw(blankTexture, r2, color2);
                    }
                }
            }

            // Closes the outline along the map's top edge under each coloured cell in row 0.
            for (var i = 0; i < mapControl.MapWidth; i++)
            {
                if (color(i, 0) != OverlayColor.None)
                {
                    var color2 = new Color(0, 104, 55);

                    if (color(i, 0) == OverlayColor.Red)
                    {
                        color2 = new Color(130, 25, 30);
                    }

                    var r = mapControl.GetCellRectangleInPixels(i, 0);
                    var r2 = new Rectangle(r.X - (int)(tickWidth / 2), r.Top - (int)(tickWidth / 2), r.Width + (int)tickWidth, (int)tickWidth);

                    spriteBatch.Draw(blankTexture, r2, color2);
                }
            }

            // Closes the outline along the map's bottom edge under each coloured cell in the last
            // row.
            for (var i = 0; i < mapControl.MapWidth; i++)
            {
                if (color(i, mapControl.MapHeight - 1) != OverlayColor.None)
                {
                    var color2 = new Color(0, 104, 55);

                    if (color(i, mapControl.MapHeight - 1) == OverlayColor.Red)
                    {
                        color2 = new Color(130, 25, 30);
                    }

                    var r = mapControl.GetCellRectangleInPixels(i, mapControl.MapHeight - 1);
                    var r2 = new Rectangle(r.X - (int)(tickWidth / 2), r.Bottom - (int)(tickWidth / 2), r.Width + (int)tickWidth, (int)tickWidth);

                    spriteBatch.Draw(blankTexture, r2, color2);
                }
            }
        }
    }
}

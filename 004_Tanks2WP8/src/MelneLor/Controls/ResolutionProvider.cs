/*
 * Picks one asset size from a list by device height, then derives scales between three spaces:
 * vixels, which are always 1920 units tall; asset pixels; and device pixels. Controls store
 * geometry in vixels and convert with VixelToPixel, while the draw matrix and DeviceScale convert
 * between asset and device pixels.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Tanks2WP8.Core.Sprites;

namespace MelneLor.Controls
{
	public class ResolutionProvider
	{
		readonly float _pixelToVixelScale;
		readonly float _vixelToPixelScale;

		public ResolutionProvider(int deviceWidth, int deviceHeight, IList<int> assetsAvailable)
		{
			DeviceWidth = deviceWidth;
			DeviceHeight = deviceHeight;            
            AspectRatio = (float)DeviceWidth / DeviceHeight;
            // The list must have at least one entry; the first is the default.
            AssetSize = assetsAvailable[0];

            // The search runs only if the first entry is below the device height, and a device
            // height of exactly 1366 keeps the first entry.
            if (AssetSize < DeviceHeight && DeviceHeight != 1366)
            {
                // Takes each later entry in turn, stopping once one reaches the device height; an
                // entry of 2560 with aspect ratio above 1.2 stops the search before it is taken.
                // With {720, 1080, 1440} and height 1000 the result is 1080, and if none reaches
                // the height the last entry taken stays.
                for (int x = 1; x < assetsAvailable.Count; x++)
                {
                    if (assetsAvailable[x] == 2560 && AspectRatio > 1.2)
                        break;

                    AssetSize = assetsAvailable[x];
                    if (assetsAvailable[x] >= DeviceHeight)
                        break;
                }
            }
            if (AssetSize == 2048)
            {
                // Sets a static shared by every SpriteSheet, not just this instance.
                SpriteSheet.SpriteFudgeFactor = 1;
            }

            // Asset size 1080 gives 1920 / 1080 ≈ 1.778 vixels per pixel and 0.5625 pixels per
            // vixel.
            _pixelToVixelScale = 1920f / AssetSize;
			_vixelToPixelScale = 1 / _pixelToVixelScale;

			// The asset-pixel screen is AssetSize tall and as wide as the aspect ratio gives, so
			// SizeInVixels is always 1920 tall.
			SizeInPixels = new Vector2(AssetSize * AspectRatio, AssetSize);
			SizeInVixels = PixelToVixel(SizeInPixels);

			// Device height 1000 with asset 1080 gives about 0.926; input divides by it and
			// drawing multiplies by it.
			DeviceScale = (float)DeviceHeight / AssetSize;
			DeviceScaleMatrix = Matrix.CreateScale(DeviceScale, DeviceScale, 1);
			DeviceRectangle = new Rectangle(0, 0, DeviceWidth, DeviceHeight);
		}

		public int DeviceWidth { get; private set; }
		public int DeviceHeight { get; private set; }
		public Rectangle DeviceRectangle { get; private set; }
		public float DeviceScale { get; private set; }
		public int AssetSize { get; private set; }

		public Matrix DeviceScaleMatrix { get; private set; }

		public Vector2 SizeInVixels { get; private set; }
		public Vector2 SizeInPixels { get; private set; }

		public Vector2 PixelToVixel(Vector2 pixel)
		{
			return pixel*_pixelToVixelScale;
		}

		public float PixelToVixel(float pixel)
		{
			return pixel * _pixelToVixelScale;
		}

		public Rectangle PixelToVixel(Rectangle pixel)
		{
			// Positions are truncated and sizes rounded up: a width of 10 at 0.5625 becomes 6, not
			// 5.
			return new Rectangle((int)PixelToVixel((float)pixel.X), (int)PixelToVixel((float)pixel.Y), (int)Math.Ceiling(PixelToVixel((float)pixel.Width)), (int)Math.Ceiling(PixelToVixel((float)pixel.Height)));
		}

		public Vector2 VixelToPixel(Vector2 vixel)
		{
			return vixel * _vixelToPixelScale;
		}

		public float VixelToPixel(float pixel)
		{
			return pixel * _vixelToPixelScale;
		}

		public Rectangle VixelToPixel(Rectangle vixel)
		{
			return new Rectangle((int)VixelToPixel((float)vixel.X), (int)VixelToPixel((float)vixel.Y), (int)Math.Ceiling(VixelToPixel((float)vixel.Width)), (int)Math.Ceiling(VixelToPixel((float)vixel.Height)));
		}

		public float AspectRatio { get; private set; }
    }
}

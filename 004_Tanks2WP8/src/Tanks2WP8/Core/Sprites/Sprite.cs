/*
 * Draws one sprite, possibly animated, from a sprite sheet's texture. The frame rectangle is
 * picked by game time. The Draw overloads differ only in how they take the destination, tint,
 * rotation and scale. All of them must be called between SpriteBatch.Begin and End.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tanks2WP8.Core.Sprites
{
    public class Sprite
    {
        readonly List<Rectangle> _spriteRects;
        readonly SpriteSheet _spriteSheet;
        readonly string _name;

        public Sprite(SpriteSheet spriteSheet, List<Rectangle> spriteRects, string name)
        {
            _name = name;
            _spriteSheet = spriteSheet;
            _spriteRects = spriteRects;
        }

        public override string ToString()
        {
            return "Sprite: " + Name;
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Vector2 position, float angle, Color color, float scale)
        {
            // Rotation and scale act around the sprite's centre. Adding the origin to position
            // keeps position as the top-left corner of the unrotated sprite. The frame size comes
            // from the first frame.
            Vector2 origin = new Vector2(WidthInPixels / 2f, HeightInPixels / 2f);

            spriteBatch.Draw(_spriteSheet.Texture, position + origin, GetFrame(gameTime), color, angle, origin, scale, SpriteEffects.None, 1);
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Vector2 position)
        {
            spriteBatch.Draw(_spriteSheet.Texture, position, GetFrame(gameTime), Color.White);
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Vector2 position, Color color)
        {
            spriteBatch.Draw(_spriteSheet.Texture, position, GetFrame(gameTime), color);
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Rectangle destination)
        {
            spriteBatch.Draw(_spriteSheet.Texture, destination, GetFrame(gameTime), Color.White);
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Rectangle destination, Color color)
        {
            spriteBatch.Draw(_spriteSheet.Texture, destination, GetFrame(gameTime), color);
        }

        /// <summary>
        /// source is a sub-rectangle relative to the current frame, clipped at the frame's right
        /// and bottom edges. Example: a 64x64 frame with source (16, 0, 64, 64) draws 48x64 pixels,
        /// starting 16 pixels in from the left.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, Rectangle destination, Rectangle source, Color color)
        {
            Rectangle frame = GetFrame(gameTime);
            frame.X += source.X;
            frame.Y += source.Y;
            frame.Width = Math.Min(frame.Width - source.X, source.Width);
            frame.Height = Math.Min(frame.Height - source.Y, source.Height);
            spriteBatch.Draw(_spriteSheet.Texture, destination, frame, color);
        }

        Rectangle GetFrame(GameTime gameTime)
        {
            // The animation runs at 12 frames per second and loops. Example: with 3 frames at 1.25
            // s, (int)15 % 3 = 0 picks the first frame.
            int frameIndex = (int)(gameTime.TotalGameTime.TotalSeconds * 12) % _spriteRects.Count;
            return _spriteRects[frameIndex];
        }

        public int WidthInPixels { get { return _spriteRects[0].Width; } }
        public int HeightInPixels { get { return _spriteRects[0].Height; } }

        public string Name { get { return _name; } }
    }
}

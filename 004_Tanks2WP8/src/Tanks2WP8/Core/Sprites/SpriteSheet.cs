/*
 * Holds a sprite sheet read by the content pipeline: one texture, a list of rectangles, and a map
 * from sprite names to rectangle indices. Loaded sheets are kept in a static registry by name, so
 * any code can fetch them through GetSheet. GetSprite builds all Sprite objects on its first call,
 * grouping numbered frame names into animations. Later calls are served from that cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Tanks2WP8.Core.Sprites
{
    public class SpriteSheet : IDisposable
    {
        [ContentSerializer]
        Texture2D texture;

        [ContentSerializer]
        List<Rectangle> spriteRectangles;

        [ContentSerializer]
        Dictionary<string, int> spriteNames;

        Dictionary<string, Sprite> _sprites;
        /// <summary>
        /// Registry shared by all code; Load replaces any entry with the same name.
        /// </summary>
        static Dictionary<string, SpriteSheet> _spriteSheets = new Dictionary<string, SpriteSheet>();

        public SpriteSheet()
        {
        }

        public static SpriteSheet Load(ContentManager content, string name, string path)
        {
            SpriteSheet sheet = content.Load<SpriteSheet>(path);
            _spriteSheets[name] = sheet;
            return sheet;
        }

        /// <summary>
        /// Disposes the texture but keeps the key, so GetSheet then returns null for that name
        /// instead of throwing.
        /// </summary>
        public static void Unload(string name)
        {
            if (_spriteSheets.ContainsKey(name))
            {
                _spriteSheets[name].Dispose();
                _spriteSheets[name] = null;
            }
        }

        public void Dispose()
        {
            Texture.Dispose();
        }

        /// <summary>
        /// Used to shrink every frame rectangle when sprites are first built. Set it before a
        /// sheet's first GetSprite call, because later changes don't affect sprites already cached.
        /// </summary>
        public static int SpriteFudgeFactor { get; set; }

        public static SpriteSheet GetSheet(string name)
        {
            return _spriteSheets[name];
        }

        public Sprite GetSprite(string name)
        {
            if (_sprites == null)
            {
                _sprites = new Dictionary<string, Sprite>();

                foreach (string spriteName in spriteNames.Keys)
                {
                    // Only a name ending in a single 0 after a non-digit starts an animation:
                    // "tank0" does, while "tank10" and "0" don't. Frames tank1, tank2 and so on
                    // are then collected until the first missing number, and the sprite is stored
                    // as "tank". A name with no such 0-frame can never be returned by GetSprite.
                    if (spriteName.Length > 1 && spriteName[spriteName.Length-1] == '0')
                    {
                        if (!char.IsDigit(spriteName[spriteName.Length - 2]))
                        {
                            Rectangle spriteRectangle = spriteRectangles[spriteNames[spriteName]];
                            List<Rectangle> frames = new List<Rectangle> { FudgedRectangle(spriteRectangle) };

                            string srcSpriteName1 = spriteName.Substring(0, spriteName.Length - 1);

                            bool hasFrame = true;
                            int i = 1;
                            while (hasFrame)
                            {
                                string srcSpriteName2 = srcSpriteName1 + i.ToString(CultureInfo.InvariantCulture);
                                if (spriteNames.ContainsKey(srcSpriteName2))
                                {
                                    spriteRectangle = spriteRectangles[spriteNames[srcSpriteName2]];
                                    frames.Add(FudgedRectangle(spriteRectangle));
                                }
                                else
                                {
                                    hasFrame = false;
                                }
                                i++;
                            }
                            _sprites[srcSpriteName1] = new Sprite(this, frames, srcSpriteName1);
                        }
                    }
                }
            }

            Sprite sprite;
            if (!_sprites.TryGetValue(name, out sprite))
            {
                // Thrown for any name not built above, including the frame names themselves.
                throw new ArgumentOutOfRangeException("Sprite " + name + " does not exist");
            }

            return sprite;
        }

        /// <summary>
        /// Moves the top-left corner in by the factor and reduces width and height by the same
        /// amount. Example: a factor of 1 turns (10, 20, 32, 32) into (11, 21, 31, 31).
        /// </summary>
        static Rectangle FudgedRectangle(Rectangle spriteRect)
        {
            return new Rectangle(spriteRect.X + SpriteFudgeFactor, spriteRect.Y + SpriteFudgeFactor, spriteRect.Width - SpriteFudgeFactor, spriteRect.Height - SpriteFudgeFactor);
        }

        public Texture2D Texture { get { return texture; } }
    }
}

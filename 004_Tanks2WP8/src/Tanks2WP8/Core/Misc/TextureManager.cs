/*
 * Loads a fixed set of textures at construction, each from "Textures/<name>-<spriteSize>", and
 * serves them by name through the static Instance, which points at the latest manager built.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Tanks2WP8.Core.Misc
{
    public class TextureManager
    {
        readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

        public TextureManager(ContentManager content, string spriteSize, params string[] textures)
        {
            foreach (string name in textures)
                _textures[name] = content.Load<Texture2D>("Textures/" + name + "-" + spriteSize);

            Instance = this;
        }

        public static TextureManager Instance { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException for any name not given to the constructor.
        /// </summary>
        public Texture2D GetTexture(string name)
        {
            return _textures[name];
        }
    }
}

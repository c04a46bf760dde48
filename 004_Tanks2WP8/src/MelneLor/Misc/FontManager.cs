/*
 * Holds one lazily created instance that loads three Impact sprite fonts sized to the screen
 * height and returns them by size. LoadContent(game, provider) must run before GetFont: it stores
 * the game and resolution provider, reloads the fonts whenever the graphics device resets, and
 * loads them once right away. NormalizeString separately reduces text to printable ASCII plus
 * newlines.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using MelneLor.Controls;

namespace MelneLor.Misc
{
    public class FontManager
    {
        private static FontManager _instance;
        private FontManager() { }
        static public FontManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new FontManager();
                return FontManager._instance;
            }
        }

        //to counter aerial chars from impact
        public static string NormalizeString(string s)
        {
            if (s != null)
            {
                bool containsAerialLetters = false;
                for (int i = 0; !containsAerialLetters && i < s.Length; i++)
                {
                    // Any character below 32 or above 127, other than a newline, triggers
                    // normalization.
                    containsAerialLetters = s[i] != '\n' && (s[i] < 32 || s[i] > 127);
                }
                if (containsAerialLetters)
                {
                    // FormD splits an accented letter into its base letter and a combining mark,
                    // so the filter below keeps the base letter: "é" becomes "e".
                    s = s.Normalize(NormalizationForm.FormD);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (s[i] == '\n' || (s[i] >= 32 && s[i] < 128))
                        {
                            sb.Append(s[i]);
                        }
                    }
                    s = sb.ToString();
                }
            }

            return s;
        }

        Dictionary<FontSize, SpriteFont> _fontList;
        Game _game;
        ResolutionProvider _resolutionProvider;

        //to call once, during the loadcontent
        public void LoadContent(Game game, ResolutionProvider resolutionProvider)
        {

            _resolutionProvider = resolutionProvider;
            _game = game;
            // A reset rebuilds the dictionary with new font objects.
            game.GraphicsDevice.DeviceReset += delegate(object sender, EventArgs args)
            {
                LoadContent();
            };
            LoadContent();
        }
        private void LoadContent()
        {
            _fontList = new Dictionary<FontSize, SpriteFont>();

            List<int> fontSize = new List<int>(new int[] { 120, 96, 90, 80, 64, 60, 53, 52, 48, 45, 42, 40, 39, 38, 36, 32, 30, 26, 25, 23, 21, 20, 16 });
            int Large = 60, Medium = 40, Small = 26;
            // Sizes scale against a 1280-pixel height. At 800 pixels the scale is 0.625, so Large
            // aims at 37.5, Medium at 25 and Small at 16.25.
            double scale = _resolutionProvider.SizeInPixels.Y / 1280d;
            // Picks the listed size nearest the target. A tie keeps the later, smaller size, so
            // 37.5 resolves to 38.
            Large = fontSize.Aggregate((x, y) => Math.Abs(x - Large * scale) < Math.Abs(y - Large * scale) ? x : y);
            Medium = fontSize.Aggregate((x, y) => Math.Abs(x - Medium * scale) < Math.Abs(y - Medium * scale) ? x : y);
            Small = fontSize.Aggregate((x, y) => Math.Abs(x - Small * scale) < Math.Abs(y - Small * scale) ? x : y);

            _fontList[FontSize.Large] = _game.Content.Load<SpriteFont>(@"Fonts\Impact-" + Large);
            // Sizes below 33 get a spacing of -4, larger sizes -3.
            _fontList[FontSize.Large].Spacing = Large < 33 ? -4 : -3;
            _fontList[FontSize.Medium] = _game.Content.Load<SpriteFont>(@"Fonts\Impact-" + Medium);
            _fontList[FontSize.Medium].Spacing = Medium < 33 ? -4 : -3;
            _fontList[FontSize.Small] = _game.Content.Load<SpriteFont>(@"Fonts\Impact-" + Small);
            _fontList[FontSize.Small].Spacing = Small < 33 ? -4 : -3;
        }

        public SpriteFont GetFont(FontSize size)
        {
            // Before LoadContent the dictionary is null, and only Large, Medium and Small are
            // stored.
            return _fontList[size];
        }
    }
}

/*
 * Small color, vector and integer helpers, called as extension or static methods.
 */
using Microsoft.Xna.Framework;

namespace Tanks2WP8.Core.Misc
{
    public static class Utilities
    {
        public static Color SetAlpha(this Color color, float alpha)
        {
            return new Color(new Vector4(color.R / 255f, color.G / 255f, color.B / 255f, alpha));
        } 
        
        public static Vector2 Floor(this Vector2 v)
        {
            return new Vector2((int) v.X, (int) v.Y);
        }

        /// <summary>
        /// The result stays in [0, m) for positive m: x = -1 and m = 5 give (-1 + 5) % 5 = 4.
        /// </summary>
        public static int ModWithNegative(int x, int m)
        {
            return (x % m + m) % m;
        }
    }
}

// Stands in for Particle2D of the Supernova 2D particle engine (third-party, not to be had): one
// pooled particle. Only what the game's effects and modifiers use.
using Microsoft.Xna.Framework;

namespace Supernova.Particles2D
{
    public class Particle2D
    {
        public Vector2 Position { get; set; }

        /// <summary>
        /// Pixels per 1/60 s, the frame of a fixed-step game.
        /// </summary>
        public Vector2 Velocity { get; set; }

        public Vector2 Scale { get; set; }

        public float Rotation { get; set; }

        public float Alpha { get; set; }

        public Color Color { get; set; }

        internal bool IsActive;
        internal float InceptionMilliseconds;
        internal int TextureIndex;
    }
}

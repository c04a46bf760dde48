/*
 * Builds a dust cloud particle effect for a moving unit, tuned by unit type and tinted by terrain.
 * GenerateEffect picks scale, speed and particle lifetime from the unit type. It then builds the
 * effect around one shared ColorModifier and stores the result. SetDustType changes that
 * modifier's color, which new particles pick up at birth. SetDustType has no effect until
 * GenerateEffect has stored an effect.
 */
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Supernova.Particles2D.Modifiers.Alpha;
using Supernova.Particles2D.Modifiers.Scale;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Misc;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;

namespace Tanks2WP8.GameUI
{
    public class DustParticleEffect : ParticleEffectAnimation
    {
        /// <summary>
        /// Null until GenerateEffect runs; SetDustType checks it before changing the color.
        /// </summary>
        ParticleEffect2D _particleEffect;
        /// <summary>
        /// Created once in the constructor and added to every generated effect, so a color set
        /// through SetDustType reaches the live effect without rebuilding it.
        /// </summary>
        ColorModifier _colorModifier;
        readonly UnitType _unitType;

        public DustParticleEffect(Control parentControl, UnitType unitType)
            : base(parentControl, false, parentControl.Parent)
        {
            _unitType = unitType;
            _colorModifier = new ColorModifier();
        }

        protected override ParticleEffect2D GenerateEffect(ResolutionProvider resolutionProvider)
        {
            // Defaults for unit types the switch does not list: half scale, 1.5 vixels of speed
            // and a 700 ms particle life.
            var scale = 0.5f;
            var speed = resolutionProvider.VixelToPixel(1.5f);
            var particleAge = 700;
            switch (_unitType)
            {
                //These are the extreme cases
                case UnitType.Tank: //Really big dust clouds!
                    scale = 0.6f;
                    speed = resolutionProvider.VixelToPixel(2f);
                    particleAge = 500;
                    break;
                case UnitType.Scout: //Wispy, light dust clouds
                    scale = 0.3f;
                    speed = resolutionProvider.VixelToPixel(1f);
                    particleAge = 500;
                    break;
                case UnitType.Mech: //Wispy, light dust clouds
                    scale = 0.3f;
                    speed = resolutionProvider.VixelToPixel(2f);
                    particleAge = 700;
                    break;
                case UnitType.ThunderArtillery: //Very heavy dust clouds
                    scale = 0.6f;
                    speed = resolutionProvider.VixelToPixel(2f);
                    particleAge = 500;
                    break;
                case UnitType.MDV:
                    scale = 0.25f;
                    speed = resolutionProvider.VixelToPixel(0.8f);
                    particleAge = 460;
                    break;
            }

            // Particles fade out and shrink from the chosen scale to zero over their age. For a
            // Tank, that means starting at 0.6 and vanishing after 500 ms.
            _particleEffect = ParticleEffect2DFactory.Initialize(35, particleAge)
                .SetMaxParticleSpeed(speed)
                .SetEmitAmount(4)
                .AddModifier(new AlphaAgeTransform {FadeIn = false})
                .AddModifier(new ScaleAgeTransform
                {
                    StartScale = new Vector2(scale, scale),
                    EndScale = new Vector2(0, 0)
                })
                .AddModifier(_colorModifier)
                .Create();
            _particleEffect.Textures.Add(TextureManager.Instance.GetTexture("Smoke"));
            // Assigned each time an effect is generated, so the base class uses an 80 ms emit rest
            // period for dust.
            EmitRestPeriodMs = 80;

            return _particleEffect;
        }

        public void SetDustType(TerrainType type)
        {
            // A call made before GenerateEffect is dropped rather than stored. Terrain types not
            // listed below keep whatever color was set last.
            if (_particleEffect != null)
                switch (type)
                {
                    case TerrainType.Mountains:
                        _colorModifier.Color = Color.Brown;
                        break;
                    case TerrainType.Desert:
                        _colorModifier.Color = Color.DarkGoldenrod;
                        break;
                    case TerrainType.Plains:
                        _colorModifier.Color = Color.DarkGreen;
                        break;
                    case TerrainType.Forest:
                        _colorModifier.Color = Color.DarkBlue;
                        break;
                    case TerrainType.Roads:
                        _colorModifier.Color = Color.DarkGray;
                        break;
                    case TerrainType.City:
                        _colorModifier.Color = Color.DarkGray;
                        break;
                    case TerrainType.Water:
                        _colorModifier.Color = Color.Blue;
                        break;
                }
        }

        /// <summary>
        /// Tints each particle once, when its age is zero, with the current Color. Particles
        /// already alive keep their old tint after Color changes.
        /// </summary>
        public class ColorModifier : IModifier
        {
            public ColorModifier()
            {
                // White until SetDustType picks a terrain.
                Color = Color.White;
            }

            public void Update(float particleAge, double totalMilliseconds, double elapsedSeconds, Particle2D particle)
            {
                if (particleAge == 0 && particle.Color != Color)
                    particle.Color = Color;
            }

            public Color Color { get; set; }
        }
    }
}

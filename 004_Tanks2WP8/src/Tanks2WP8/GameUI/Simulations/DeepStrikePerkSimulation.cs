/*
 * Plays the Deep Strike perk. It announces the perk, scrolls the map to the target cell, then
 * flies a missile sprite to that cell while a scout sprite fades in there. The chain yields two
 * steps: the map scroll, then one group holding the missile's scale, position, spin and fade
 * together with the scout's fade-in. The icon, the title and the particle effects are started
 * directly rather than yielded. They begin when the iterator reaches them and the chain does not
 * wait for them.
 */
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using Tanks2Engine.Game;
using Tanks2WP8.Core.Sprites;

namespace Tanks2WP8.GameUI.Simulations
{
    public class DeepStrikePerkSimulation : AnimationChain
    {
        private readonly FastRandom _random;
        private readonly ControlBasedScreen _screen;
        private readonly DeepStrikePerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly bool _isEnemy;

        public DeepStrikePerkSimulation(ControlBasedScreen screen, DeepStrikePerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, bool isEnemy)
            : base()
        {
            _screen = screen;
            _action = action;
            _turnBuilder = turnBuilder;
            _map = map;
            _hud = hud;
            _isEnemy = isEnemy;
            _random = new FastRandom();
        }

        protected override System.Collections.Generic.IEnumerable<IAnimation> Animations()
        {
            // icon animation
            PerkAnimations.CreatePerkIconAnimation(_screen, ActivePerk.DeepStrike).Start();

            // text animation
            PerkAnimations.CreatePerkTitleAnimation(_screen, "Deep Strike", _isEnemy).Start();

            // scroll map
            yield return AnimationHelpers.ScrollMapPositionOnScreen(_action.Position, _map);
            
            // projectile
            var missile = new SpriteControl(_screen, _map, SpriteSheet.GetSheet("HUD").GetSprite("ProjectileMedium"));
            // Map cells are 108 vixels wide. When the control is wider than the grid, the surplus
            // is halved below to centre it. For example, a width of 1200 with MapWidth 10 gives an
            // offsetX of 120 and a 60-vixel shift.
            var offsetX = _map.WidthInVixels > 108 * _map.MapWidth ? _map.WidthInVixels - 108 * _map.MapWidth : 0;
            // The missile is centred in the 108-square cell at (X, Y+1), 30 vixels lower than the
            // scout placed below.
            missile.RelativePositionInVixels = new Vector2(offsetX / 2, 30) + 108 * new Vector2(_action.Position.X, (_action.Position.Y + 1)) + (new Vector2(108, 108) / 2 - new Vector2(missile.WidthInVixels, missile.HeightInVixels) / 2);
            // For any row 0 or greater, this point's Y is -216 or less, which is above the map's
            // top edge. For example, row 3 gives (540, -540).
            var endPosition = new Vector2(2.0f * 270, (2 + _action.Position.Y) * -108);
            // The angle toward endPosition is offset by a quarter turn of pi/4.
            missile.Angle = (float)AnimationHelpers.AngleBetween(missile.RelativePositionInVixels, endPosition) + MathHelper.PiOver4;
            var animations = new System.Collections.Generic.List<IAnimation>();
            float duration = 1.5f;
            // The missile shrinks from 6 times to 1.5 times its size over the full 1.5 s flight.
            animations.Add(new ControlScaleAnimation(missile, System.TimeSpan.FromSeconds(duration), 6f, 1.5f));
            animations.Add(new ControlPositionAnimation(missile, System.TimeSpan.FromSeconds(duration), endPosition, Vector2.Zero));
            // The 0.7 s delay makes the 0.8 s spin end exactly at 1.5 s, together with the flight.
            animations.Add(new ControlAngleAnimation(missile, System.TimeSpan.FromSeconds(0.8f), missile.Angle, MathHelper.TwoPi) { Delay = System.TimeSpan.FromSeconds(duration - 0.8f) });
            // The missile fades out only after the flight, so the group lasts 1.9 s.
            animations.Add(new ControlOpacityAnimation(missile, System.TimeSpan.FromSeconds(0.4f), 1.0f, 0) { Delay = System.TimeSpan.FromSeconds(duration) });

            // Exhaust
            new SmokeParticleEffect(missile, null, true) { Duration = System.TimeSpan.FromSeconds(1.4f) }.Start();
            // The exhaust and impact effects follow the missile and stop between 1.3 s and 1.4 s,
            // before the 1.5 s flight ends.
            new Tanks2WP8.GameUI.Effects.FireballParticleEffect(missile, false, true) { Duration = System.TimeSpan.FromSeconds(1.4f) }.Start();

            // Impact
            new ExplosionParticleEffect(missile, 1.0f, Color.White, Color.White, 1) { Duration = System.TimeSpan.FromSeconds(1.35f) }.Start();
            new Tanks2WP8.GameUI.Effects.SparkParticleEffect(missile, true, true) { Duration = System.TimeSpan.FromSeconds(1.3f) }.Start();

            // Enemy
            var enemy = new SpriteControl(_screen, _map, UnitUI.GetUI(UnitType.Scout, UnitUIMode.Still, !_isEnemy).Sprite);
            enemy.RelativePositionInVixels = new Vector2(offsetX / 2, 0) + 108 * new Vector2(_action.Position.X, (_action.Position.Y + 1)) + new Vector2(0, -12 + enemy.HeightInVixels / 2);
            enemy.Opacity = 0;
            // The scout appears as the missile arrives, fading in from 1.5 s to 1.9 s, alongside
            // the missile's fade-out.
            animations.Add(new ControlOpacityAnimation(enemy, System.TimeSpan.FromSeconds(0.4f), 0, 1.0f) { Delay = System.TimeSpan.FromSeconds(duration) });

            yield return new AnimationGroup(animations.ToArray());
        }
    }
}

/*
 * Plays the Hover perk on one unit. It announces the perk, scrolls the map to the unit named by
 * the action's UnitId, then puffs six cloud sprites out of the unit's centre while a black copy of
 * its sprite slides off as a shadow. Only the cloud animations are yielded as the chain's last
 * step. The shadow's slide and fade are started directly, and its pulsing scale is driven by its
 * Updated event, which nothing in this code stops. Each cloud draws its timing, size and drift
 * from a FastRandom created per simulation.
 */
using System.Collections.Generic;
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
    public class HoverPerkSimulation : AnimationChain
    {
        private readonly FastRandom _random;
        private readonly ControlBasedScreen _screen;
        private readonly HoverPerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly bool _isEnemy;

        public HoverPerkSimulation(ControlBasedScreen screen, HoverPerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, bool isEnemy)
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
            PerkAnimations.CreatePerkIconAnimation(_screen, ActivePerk.Hover).Start();

            // text animation
            PerkAnimations.CreatePerkTitleAnimation(_screen, "Hover", _isEnemy).Start();

            var unit = MapControlHelper.FindUnitControl(_map, _action.UnitId);

            // Because Animations is an iterator, the clouds are created only after this scroll
            // step completes.
            yield return AnimationHelpers.ScrollMapPositionOnScreen(unit.Unit.Position, _map);

            // the hover
            {
                // There are two of each of the three cloud sprites, all starting invisible.
                var clouds = new List<SpriteControl>()
                {
                    new SpriteControl(_screen, unit, SpriteSheet.GetSheet("Menus").GetSprite("Cloud1v")) { Opacity = 0 },
                    new SpriteControl(_screen, unit, SpriteSheet.GetSheet("Menus").GetSprite("Cloud2v")) { Opacity = 0 },
                    new SpriteControl(_screen, unit, SpriteSheet.GetSheet("Menus").GetSprite("Cloud3v")) { Opacity = 0 },
                    new SpriteControl(_screen, unit, SpriteSheet.GetSheet("Menus").GetSprite("Cloud1v")) { Opacity = 0 },
                    new SpriteControl(_screen, unit, SpriteSheet.GetSheet("Menus").GetSprite("Cloud2v")) { Opacity = 0 },
                    new SpriteControl(_screen, unit, SpriteSheet.GetSheet("Menus").GetSprite("Cloud3v")) { Opacity = 0 },
                };

                var animations = new List<IAnimation>();
                foreach (var cloud in clouds)
                {
                    // Each cloud is centred on the unit.
                    cloud.RelativePositionInVixels = new Vector2(unit.WidthInVixels, unit.HeightInVixels) / 2 - new Vector2(cloud.WidthInVixels, cloud.HeightInVixels) / 2;
                    // The random value sets the cloud's lifetime. For example, 0.5 gives 1.5 s:
                    // 0.75 s to fade in and grow, 1.5 s of drift, and a fade-out starting at 0.75
                    // s.
                    float time = 2.0f * (float)_random.NextDouble() + 0.5f;
                    animations.Add(new ControlOpacityAnimation(cloud, System.TimeSpan.FromSeconds(time / 2), 0, 0.8f));
                    // The final scale is 0.05 plus a fifth of a random value. For example, 0.5
                    // gives 0.15.
                    animations.Add(new ControlScaleAnimation(cloud, System.TimeSpan.FromSeconds(time / 2), 0, 0.05f + (float)_random.NextDouble() / 5));
                    // Each cloud drifts left or right, by a distance from Next(40, 60).
                    animations.Add(new ControlPositionAnimation(cloud, System.TimeSpan.FromSeconds(time), new Vector2(0, 0), new Vector2((_random.NextBool() ? -1 : 1)*_random.Next(40, 60), 0)));
                    // The fade-out starts just as the fade-in peaks at 0.8 and reaches 0 when the
                    // drift ends.
                    animations.Add(new ControlOpacityAnimation(cloud, System.TimeSpan.FromSeconds(time / 2), 0.8f, 0) { Delay = System.TimeSpan.FromSeconds(time / 2) });
                }

                // The shadow reuses the unit's still sprite, tinted black.
                var shadow = new SpriteControl(_screen, unit, UnitUI.GetUI(unit.Unit.Type, UnitUIMode.Still, !_isEnemy).Sprite);
                shadow.Color = Color.Black;
                // Over 1 s the shadow moves 10 vixels right and down, while its opacity drops from
                // 1 to 0.2.
                new ControlPositionAnimation(shadow, System.TimeSpan.FromSeconds(1), Vector2.Zero, new Vector2(10, 10)).Start();
                new ControlOpacityAnimation(shadow, System.TimeSpan.FromSeconds(1), 1, 0.2f).Start();
                shadow.Updated += (object s, GameTime g) =>
                    {
                        // The shadow's scale swings between 0.9 and 1.1 with the sine of total
                        // game time, one cycle about every 6.28 s.
                        shadow.Scale = 1.0f + 0.1f * (float)System.Math.Sin(g.TotalGameTime.TotalSeconds);
                    };

                var overlay = new SpriteControl(_screen, unit, UnitUI.GetUI(unit.Unit.Type, UnitUIMode.Still, !_isEnemy).Sprite);

                // The chain step lasts as long as the longest-lived cloud.
                yield return new AnimationGroup(animations.ToArray());
            }
        }
    }
}

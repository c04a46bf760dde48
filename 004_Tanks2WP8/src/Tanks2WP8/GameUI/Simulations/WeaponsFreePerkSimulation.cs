/*
 * Plays the Weapons Free perk with the DoubleDamage icon and the "Weapons Free" title. For every
 * unit in the action's results, it lays a copy of the unit's sprite over it. The copy darkens and
 * swells with an elastic ease, then returns to white and normal size. All units' sequences are
 * yielded in one AnimationGroup, so they run at once, staggered only by their delays.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Game;

namespace Tanks2WP8.GameUI.Simulations
{
    public class WeaponsFreePerkSimulation : AnimationChain
    {
        private readonly ControlBasedScreen _screen;
        private readonly WeaponsFreePerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly bool _isEnemy;

        public WeaponsFreePerkSimulation(ControlBasedScreen screen, WeaponsFreePerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, bool isEnemy)
            : base()
        {
            _screen = screen;
            _action = action;
            _turnBuilder = turnBuilder;
            _map = map;
            _hud = hud;
            _isEnemy = isEnemy;
        }

        protected override System.Collections.Generic.IEnumerable<IAnimation> Animations()
        {
            // icon animation
            PerkAnimations.CreatePerkIconAnimation(_screen, ActivePerk.DoubleDamage).Start();

            // text animation
            PerkAnimations.CreatePerkTitleAnimation(_screen, "Weapons Free", _isEnemy).Start();

            var results = new List<UnitPerkResult>(_action.GetResults(_turnBuilder));
            {
                var animations = new List<IAnimation>();
                for (int i = 0; i < results.Count; i++)
                {
                    var unit = MapControlHelper.FindUnitControl(_map, results[i].UnitId);
                    // The overlay uses the still sprite for the side opposite _isEnemy.
                    var shadow = new SpriteControl(_screen, unit, UnitUI.GetUI(unit.Unit.Type, UnitUIMode.Still, !_isEnemy).Sprite);
                    // The stagger grows with the index. For unit 2, the colour starts at 0.6 s and
                    // the scale at 0.4 s, and the first group ends at 1.6 s. The 0.5 s return to
                    // white and scale 1 starts once that group finishes.
                    animations.Add(new SequentialAnimations(
                        new AnimationGroup(
                            new ControlColorAnimation(shadow, System.TimeSpan.FromSeconds(1), Color.White, new Color(100, 100, 100)) { Delay = System.TimeSpan.FromSeconds(i * 0.3f), EaseFunction = EaseFunction.Elastic },
                            new ControlScaleAnimation(shadow, System.TimeSpan.FromSeconds(1), 1, 1.5f) { Delay = System.TimeSpan.FromSeconds(i * 0.2f), EaseFunction = EaseFunction.Elastic }
                            ),
                        new AnimationGroup(
                            new ControlColorAnimation(shadow, System.TimeSpan.FromSeconds(0.5), new Color(100, 100, 100), Color.White),
                            new ControlScaleAnimation(shadow, System.TimeSpan.FromSeconds(0.5), 1.5f, 1))
                            ));
                }

                yield return new AnimationGroup(animations.ToArray());
            }
        }
    }
}

/*
 * Plays the heal perk. It starts the perk icon and title, then, for each heal result in order,
 * plays a burst on the healed unit: sound, white-to-green explosion and heal particles. When the
 * amount is non-zero, an HP number follows the burst. Every step except the last also flies a
 * projectile to the next healed unit, and the steps run one after another, so the heal hops from
 * unit to unit. With no results, the sequence is empty.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Sounds;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using Tanks2WP8.Core.Animations;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI.Simulations
{
    public class HealPerkSimulation : AnimationChain
    {
        private readonly ControlBasedScreen _screen;
        private readonly HealPerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly bool _isEnemy;

        public HealPerkSimulation(
            ControlBasedScreen screen, HealPerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, bool isEnemy)
        {
            _screen = screen;
            _action = action;
            _turnBuilder = turnBuilder;
            _map = map;
            _hud = hud;
            _isEnemy = isEnemy;
        }

        protected override IEnumerable<IAnimation> Animations()
        {
            PerkAnimations.CreatePerkIconAnimation(_screen, ActivePerk.Heal).Start();
            PerkAnimations.CreatePerkTitleAnimation(_screen, "Heal", _isEnemy).Start();

            // The results are copied into a list so the loop can index them and look one ahead.
            var results = new List<HealPerkResult>(_action.GetResults(_turnBuilder));
            List<IAnimation> animations = new List<IAnimation>();

            for (int i = 0; i < results.Count; i++)
            {
                var unit = MapControlHelper.FindUnitControl(_map, results[i].UnitId);

                var resultAnimation = new AnimationGroup(
                    new ActionAnimation(() => SoundManager.Instance.PlayEffect("MedicHit")),
                    new ExplosionParticleEffect(unit, 0.8f, Color.White, Color.Green, 3) {Duration = TimeSpan.FromSeconds(0.35f)},
                    new HealParticleEffect(unit) { Duration = TimeSpan.FromSeconds(0.5f) }
                    );
                    

                // A zero amount gets no HP number.
                if (results[i].Amount != 0)
                {
                    // The amount is stored on the unit because a lambda that read results[i] would
                    // see the shared for-loop variable i at its final value when the burst
                    // completes.
                    unit.Tag = results[i].Amount;

                    resultAnimation.Complete += (s, e) => ScoreAnimations.CreateHpAnimation(
                        unit.RelativePositionInVixels + unit.ScrollOffsetInVixels, _map, _hud, (int) unit.Tag, false, false).Start();
                }
                


                // Each step before the last groups its burst with a projectile to the next unit,
                // so the two play at the same time.
                if (i + 1 < results.Count)
                {
                    var destination = MapControlHelper.FindUnitControl(_map, results[i + 1].UnitId);

                    animations.Add(new AnimationGroup(
                        resultAnimation,
                        CombatAnimation.CreateProjectileAnimation(unit, destination, _map, _hud, ActivePerk.Heal)));
                }
                else
                {
                    animations.Add(resultAnimation);
                }


            }

            yield return new SequentialAnimations(animations.ToArray());
        }
    }
}

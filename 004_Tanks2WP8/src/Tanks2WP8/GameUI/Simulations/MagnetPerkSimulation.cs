/*
 * Plays the Magnet perk. It announces the perk, then walks the unit results that the action
 * computes from the turn builder, in list order. For each unit it adds a magnet overlay icon and
 * plays a hit sound with smoke, fire, explosion and spark effects. Every unit except the last also
 * fires a projectile to the next unit in the list. All steps go into one SequentialAnimations, so
 * each unit's turn starts only after the previous unit's effects and projectile finish.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Sounds;
using Tanks2Engine.Actions;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Animations;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI.Effects;
using Tanks2Engine.Game;

namespace Tanks2WP8.GameUI.Simulations
{
    public class MagnetPerkSimulation : AnimationChain
    {
        private readonly ControlBasedScreen _screen;
        private readonly MagnetPerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly bool _isEnemy;

        public MagnetPerkSimulation(ControlBasedScreen screen, MagnetPerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, bool isEnemy)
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
            // perk animation
            {
                // icon animation
                PerkAnimations.CreatePerkIconAnimation(_screen, ActivePerk.Magnet).Start();

                // text animation
                PerkAnimations.CreatePerkTitleAnimation(_screen, "Magnet", _isEnemy).Start();
            }

            // The results are copied into a list so they can be counted and so the next unit can
            // be reached by index.
            var results = new List<UnitPerkResult>(_action.GetResults(_turnBuilder));
            {
                var animations = new List<IAnimation>();
                for (int i = 0; i < results.Count; i++)
                {
                    var unit = MapControlHelper.FindUnitControl(_map, results[i].UnitId);
                    // The effect group is built now but plays only when the sequence reaches it.
                    // Its particle effects last 0.25 s to 0.4 s.
                    var animation = new AnimationGroup(
                        new ActionAnimation(() => { SoundManager.Instance.PlayEffect("MDVHit"); }),
                        new SmokeParticleEffect(unit, null, true) { Duration = System.TimeSpan.FromSeconds(0.4) },
                        new FireballParticleEffect(unit, true, false) { Duration = System.TimeSpan.FromSeconds(0.4) },
                        new ExplosionParticleEffect(unit, 1.5f, Color.White, Color.White, 4) { Duration = System.TimeSpan.FromSeconds(0.25) },
                        new ExplosionParticleEffect(unit, 0.8f, new Color(155, 155, 155), ColorHelper.SetBrightness(new Color(155, 155, 155), 0.5), 2) { Duration = System.TimeSpan.FromSeconds(0.35) },
                        new SparkParticleEffect(unit, true, true) { Duration = System.TimeSpan.FromSeconds(0.30) }
                        );
                    // The icon is created when this ActionAnimation runs, not while the list is
                    // built, so each unit is marked only when its turn comes. It sits 40 vixels in
                    // from the unit's bottom-right corner.
                    animations.Add(
                        new ActionAnimation(() =>
                        {
                            var arrow = new SpriteControl(_screen, unit, SpriteSheet.GetSheet("HUD").GetSprite("Overlay_MagnetIcon"));
                            arrow.RelativePositionInVixels = new Vector2(unit.WidthInVixels - 40, unit.HeightInVixels - 40);
                        })
                        );
                    
                    // For three results the sequence is: icon 0, effects 0 with projectile 0→1,
                    // icon 1, effects 1 with projectile 1→2, icon 2, effects 2. Empty results give
                    // an empty sequence.
                    if (i + 1 < results.Count)
                    {
                        var unit2 = MapControlHelper.FindUnitControl(_map, results[i + 1].UnitId);
                        var projectile = CombatAnimation.CreateProjectileAnimation(unit, unit2, _map, _hud, ActivePerk.Magnet);
                        animations.Add(new AnimationGroup(animation, projectile));
                    }
                    else
                    {
                        animations.Add(animation);
                    }
                }

                yield return new SequentialAnimations(animations.ToArray());
            }
        }
    }
}

/*
 * Plays the air-strike perk as a chain of animations. It first scrolls the map to the target and
 * starts the perk icon and title. It then builds one animation list per map column: a hit on each
 * defender from the combat results, followed by its HP number, death, and power or money rewards,
 * plus plain hits on attacked cells that hold no unit. The non-empty columns play together, each
 * starting 0.2 s after the previous one from left to right. A temporary anchor control used for
 * the empty-cell hits is removed once that grouped animation has been yielded and the chain
 * resumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Supernova.Particles2D;
using Supernova.Particles2D.Modifiers;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2WP8.Core.Misc;

namespace Tanks2WP8.GameUI.Simulations
{
    public class AirStrikePerkSimulation : AnimationChain
    {
        private readonly ControlBasedScreen _screen;
        private readonly AirStrikePerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        private readonly bool _isEnemy;
        /// <summary>
        /// Index into the EarningsOnDefender Power and Money arrays, choosing whose rewards are
        /// shown.
        /// </summary>
        private readonly int _playerIndex;

        public AirStrikePerkSimulation(
            ControlBasedScreen screen, AirStrikePerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, int playerIndex, bool isEnemy)
        {
            _screen = screen;
            _action = action;
            _turnBuilder = turnBuilder;
            _map = map;
            _hud = hud;
            _isEnemy = isEnemy;
            _playerIndex = playerIndex;
        }

        protected override IEnumerable<IAnimation> Animations()
        {
            // This is yielded, so the steps below run only once the chain resumes after the
            // scroll.
            yield return AnimationHelpers.ScrollMapPositionOnScreen(_action.Target, _map);


            // The icon and title are started rather than yielded, so they play alongside the
            // strikes without holding them up.
            PerkAnimations.CreatePerkIconAnimation(_screen,ActivePerk.AirStrike).Start();
            PerkAnimations.CreatePerkTitleAnimation(_screen, "Air Strike", _isEnemy).Start();

            // Every cell the strike hits. Cells that hold a defender are removed in the loop
            // below, leaving only empty cells for plain hits.
            var unitlessAttackPositions =
                CombatLogic.GetAirStrikeAttackPositions(_turnBuilder, _action.Target).Positions().ToList();

            {
                // One list per map column, indexed by x. Every defender's and every attacked
                // cell's x must lie in [0, MapWidth).
                var animationColumns = new List<IAnimation>[_map.MapWidth];
                for (int i = 0; i < animationColumns.Length; ++i)
                {
                    animationColumns[i] = new List<IAnimation>();
                }



                foreach (var result in _action.GetCombatResults(_turnBuilder))
                {
                    var defender = MapControlHelper.FindUnitControl(_map, result.Defender.Id);
                    var defenderMapPosition = defender.Position;
                    unitlessAttackPositions.Remove(defenderMapPosition);

                    List<IAnimation> columnItemAnimations = new List<IAnimation>();


                    var beamAnimation = CombatAnimation.CreateProjectileHitAnimation(defender, UnitType.Bomber);

                    // The HP number appears only after the hit finishes, and is skipped when the
                    // damage is zero.
                    beamAnimation.Complete += (s, e) =>
                    {
                                    
                        if (result.DamageToDefender != 0)
                        {
                            ScoreAnimations.CreateHpAnimation(
                                defender.RelativePositionInVixels + defender.ScrollOffsetInVixels, _map, _hud, -result.DamageToDefender, result.IsCriticalAttack, false).Start();
                        }
                    
                    };

                    columnItemAnimations.Add(beamAnimation);



                    if (result.DefenderKilled)

                    {


                        var deathAnimation = CombatAnimation.CreateDeathAnimation(defender, result.Defender.Type);
                        deathAnimation.Complete += (s, e) =>
                        {
                            // Orbs and money show only for this player's earnings, and only when
                            // they are above zero.
                            if (result.EarningsOnDefender.Power[_playerIndex] > 0)
                                ScoreAnimations.CreateOrbAnimation(defender,
                                    _map, result.EarningsOnDefender.Power[_playerIndex], _hud, false)
                                    .Start();
                            if (result.EarningsOnDefender.Money[_playerIndex] > 0)
                                ScoreAnimations.CreateMoneyAnimation(
                                    defender.RelativePositionInVixels + defender.ScrollOffsetInVixels, _map, _hud, false)
                                    .Start();
                        };

                        columnItemAnimations.Add(deathAnimation);
                    }


                    // Hit then death play in sequence for one defender. Several defenders in the
                    // same column end up in one parallel group.
                    animationColumns[defender.Unit.Position.X].Add(new SequentialAnimations(columnItemAnimations.ToArray()));

                }

                // A temporary control sits at the target cell plus 54 vixels on each axis. Hits on
                // empty cells are positioned relative to it.
                var emptyContainer =
                    new Control(_map.Screen, _map);

                emptyContainer.RelativePositionInVixels = _map.GetCellPositionInVixels(_action.Target) +
                                                          54f*Vector2.One;

                foreach (var p in unitlessAttackPositions)
                {
                    animationColumns[p.X].Add(CombatAnimation.CreateProjectileHitAnimation(
                        emptyContainer, UnitType.Bomber, AnimationHelpers.RelativeControlPositionFromMapTarget(emptyContainer, _action.Target, p,_map)));
                }


                var finalAnimation = new List<IAnimation>();
                {
                    // The column counter counts only non-empty columns. So if only columns 2 and 5
                    // are hit, they start after 0 s and 0.2 s, not 0.4 s and 1.0 s.
                    int column = 0;
                    for (int i = 0; i < animationColumns.Length; ++i)
                    {
                        if (animationColumns[i].Count == 0)
                            continue;
                        finalAnimation.Add(new SequentialAnimations(
                            new Animation(_screen, TimeSpan.FromSeconds(0.2f*column)),
                            new AnimationGroup(animationColumns[i].ToArray())));
                        column++;
                    }

                    yield return new AnimationGroup(finalAnimation.ToArray());
                }

                // This runs once the chain resumes after the grouped strikes, so the anchor
                // outlives every hit drawn on it.
                new RemoveControlAnimation(emptyContainer).Start();
            }
        }



    }
}

/*
 * Plays the visual effect of a Charge perk action as one step of an animation chain. The perk icon
 * and title animations are started right away. Then, for each unit in the action's results, a
 * faint copy of the unit's sprite is shaken from side to side. All the per-unit shakes go into a
 * single group, which is yielded as the chain's only animation, so every affected unit shakes at
 * the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Perks;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI.Simulations
{
    public class ChargePerkSimulation : AnimationChain
    {
        private readonly FastRandom _random;
        private readonly ControlBasedScreen _screen;
        private readonly ChargePerkAction _action;
        private readonly TurnBuilder _turnBuilder;
        private readonly MapControl _map;
        private readonly HudControl _hud;
        /// <summary>
        /// Passed to the title animation and inverted when choosing the unit sprite.
        /// </summary>
        private readonly bool _isEnemy;

        public ChargePerkSimulation(ControlBasedScreen screen, ChargePerkAction action, TurnBuilder turnBuilder, MapControl map, HudControl hud, bool isEnemy)
        {
            _screen = screen;
            _action = action;
            _turnBuilder = turnBuilder;
            _map = map;
            _hud = hud;
            _isEnemy = isEnemy;
            _random = new FastRandom();
        }

        protected override IEnumerable<IAnimation> Animations()
        {
            ActivePerk perk = ActivePerk.Charge;

            // The icon and title are started here instead of being yielded, so they do not hold
            // back the shake group.
            PerkAnimations.CreatePerkIconAnimation(_screen, perk).Start();
            PerkAnimations.CreatePerkTitleAnimation(_screen, "Charge", _isEnemy).Start();

            //Gather all the results of the UnitPerkActions into a list first,
            //to avoid changing the collection while we're iterating through it.
            var allResults = new List<UnitPerkResult>(_action.GetResults(_turnBuilder));
            var perkAnimations = new List<IAnimation>();
            for (int i = 0; i < allResults.Count; i++)
            {
                var found = MapControlHelper.FindUnitControl(_map, allResults[i].UnitId);

                //Shake a faint copy of each unit to indicate the perk has kicked in
                var diamond = new SpriteControl(_screen, found, UnitUI.GetUI(found.Unit.Type, UnitUIMode.Still, !_isEnemy).Sprite) {Opacity = 0.3f};

                var movementAnimations = new List<IAnimation>();
                Vector2 currentPosition = new Vector2(0.0f, 0.0f);
                // The loop limit calls _random.Next(6, 10) again at every check, so the number of
                // moves is not one fixed draw. The loop ends the first time j reaches the value
                // drawn on that check.
                for (int j = 0; j < _random.Next(6, 10); j++)
                {
                    // Odd steps shift the copy right and even steps shift it left, by 10 to 20
                    // units of horizontal offset. Each step lasts 0.1 s plus up to a twentieth of
                    // a second more.
                    Vector2 newPosition = new Vector2(((j%2 != 0) ? 1.0f : -1.0f)*_random.Next(10, 20), 0.0f);
                    movementAnimations.Add(new ControlPositionAnimation(diamond, TimeSpan.FromSeconds(0.1f + _random.NextDouble()/20.0), currentPosition, newPosition));
                    currentPosition = newPosition;
                }
                // The last step brings the copy back to zero offset, so every shake ends where it
                // began.
                movementAnimations.Add(new ControlPositionAnimation(diamond, TimeSpan.FromSeconds(0.1f), currentPosition, new Vector2(0.0f, 0.0f)));

                perkAnimations.Add(new SequentialAnimations(movementAnimations.ToArray()));
            }
            yield return new AnimationGroup(perkAnimations.ToArray());
        }
    }
}

/*
 * Creates floating feedback for HP changes, earned city points, earned money and collected power
 * orbs. Each method builds controls under the HUD and returns a SequentialAnimations that ends by
 * removing them. Each also hooks the controls' Updated event so that, unless unlockedFromMap is
 * true, they follow map scrolling. It does this by comparing the map's scroll offset with the
 * value kept from the previous update in Tag. The city, money and orb flights also shift their
 * position path back by the same amount so they still land on their HUD target. Completion
 * handlers refresh the matching HUD counter.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Tanks2WP8.Constants;
using Tanks2WP8.Core.Misc;
using Tanks2WP8.Core.Sprites;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Misc;
using MelneLor.Sounds;
using ColorHelper = MelneLor.Controls.ColorHelper;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI
{
    public static class ScoreAnimations
    {
        /// <summary>
        /// Shared by all orb animations for random delays, travel times and pulse phases.
        /// </summary>
        private static readonly FastRandom _random = new FastRandom();

        public static IAnimation CreateHpAnimation(Vector2 spawn, MapControl map, HudControl hud, int hpChange, bool critical, bool unlockedFromMap)
        {
            var container = new Control(hud.Screen, hud) { RelativePositionInVixels = spawn };
            // Negative values already carry a minus sign, so only zero or gains get a "+". Losses
            // are red, and zero or gains are green.
            var textBlock = new TextBlock(hud.Screen, container, (hpChange < 0 ? string.Empty : "+") + hpChange.ToString(), FontSize.Small, hpChange < 0 ? Color.Red : Color.Green)
            {
                RelativePositionInVixels = new Vector2(35, 0)
            };

            // The critical icon sits to the left of the number, and the "Crit" sound plays when
            // the animation is created, not when it starts.
            if (critical)
            {
                var criticalIcon = new SpriteControl(hud.Screen, container, SpriteSheet.GetSheet("HUD").GetSprite("CriticalIcon"))
                {
                    RelativePositionInVixels = new Vector2(-20, -9)
                };
                SoundManager.Instance.PlayEffect("Crit");
            }

            // Baseline for the scroll tracking in the Updated handler below; every update replaces
            // it with the current scroll offset.
            container.Tag = map.RelativePositionInVixels;

            var animation = new SequentialAnimations(new AnimationGroup
                                                        {
                                                            new ControlPositionAnimation(container, TimeSpan.FromSeconds(1), new Vector2(), new Vector2(0, -140)),
                                                            new ControlOpacityAnimation(container, TimeSpan.FromSeconds(1), 1, 0)
                                                            {
                                                                Delay = TimeSpan.FromSeconds(0.5f)
                                                            }
                                                        },
                                                        new RemoveControlAnimation(container));
            container.Updated += (s, e) =>
            {
                if (!unlockedFromMap)
                {
                    // Moves the text by however far the map scrolled since the last update. For
                    // example, a scroll change of (0, 20) moves it 20 vixels down, keeping it over
                    // the same map spot.
                    container.RelativePositionInVixels += map.ScrollOffsetInVixels - (Vector2)container.Tag;
                    container.Tag = map.ScrollOffsetInVixels;
                }
            };
            return animation;
        }

        public static IAnimation CreateCityAnimation(Vector2 spawn, MapControl map, HudControl hud, bool unlockedFromMap)
        {
            var container = new Control(hud.Screen, hud) { RelativePositionInVixels = spawn };
            var currencyIcon = new SpriteControl(hud.Screen, container, SpriteSheet.GetSheet("HUD").GetSprite("HUD_City_Blue"))
            {
                RelativePositionInVixels = new Vector2(10, -46)
            };

            container.Tag = map.RelativePositionInVixels;

            // Target beside the HUD's city counter. On a HUD 800 vixels wide, this is (294, 52).
            var destinationPosition = new Vector2(hud.ResolutionProvider.SizeInVixels.X / 2 - 106, 52);
            // The end point is given as destinationPosition - spawn, so a container starting at
            // spawn finishes at destinationPosition.
            var positionAnimation = new ControlPositionAnimation(container, TimeSpan.FromSeconds(1), new Vector2(), destinationPosition - spawn);
            // Final pop: the container fades from 0.7 to 0 while the icon grows from 0.6 to 2.4 in
            // 0.2 s.
            var shrinkAnimation = new AnimationGroup
                                  {
                                      new ControlOpacityAnimation(container, TimeSpan.FromSeconds(0.2), 0.7f, 0),
                                      new ControlScaleAnimation(currencyIcon, TimeSpan.FromSeconds(0.2), 0.6f, 2.4f),
                                  };
            // The flight and a 0.3 s fade-in run together, then the pop, then removal.
            var animation = new SequentialAnimations(new AnimationGroup { positionAnimation, new ControlOpacityAnimation(container, TimeSpan.FromSeconds(0.3f), 0, 1) },
                                                     shrinkAnimation, new RemoveControlAnimation(container));
            // The city counter and sound update when the pop finishes, just before the container
            // is removed.
            shrinkAnimation.Complete += (s, e) =>
            {
                SoundManager.Instance.PlayEffect("EarnCityPoint");
                hud.UpdateCityPoints();
            };

            container.Updated += (s, e) =>
            {
                // Scroll tracking stops once the flight's Position reaches 1, leaving the icon
                // fixed at its HUD target.
                if (!unlockedFromMap && positionAnimation.Position < 1)
                {
                    var offsetNeeded = map.ScrollOffsetInVixels - (Vector2)container.Tag;
                    container.RelativePositionInVixels += offsetNeeded;
                    container.Tag = map.ScrollOffsetInVixels;
                    // The container follows the map, but the flight path is shifted back by the
                    // same amount, so the flight still ends on the HUD destination.
                    positionAnimation.Offset(-offsetNeeded);
                }
            };

            return animation;
        }

        public static IAnimation CreateMoneyAnimation(Vector2 spawn, MapControl map, HudControl hud, bool unlockedFromMap)
        {
            var container = new Control(hud.Screen, hud) { RelativePositionInVixels = spawn };
            var currencyIcon = new SpriteControl(hud.Screen, container, SpriteSheet.GetSheet("HUD").GetSprite("HUD_Money"))
            {
                RelativePositionInVixels = new Vector2(0, 0),
                Scale = 0.7f
            };

            container.Tag = map.RelativePositionInVixels;

            // Target beside the HUD's money counter. On a HUD 800 vixels wide, this is (542, 35).
            var destinationPosition = new Vector2(hud.ResolutionProvider.SizeInVixels.X / 2 + 142, 35);
            var positionAnimation = new ControlPositionAnimation(container, TimeSpan.FromSeconds(1), new Vector2(), destinationPosition - spawn);
            var shrinkAnimation = new AnimationGroup
                                  {
                                      new ControlOpacityAnimation(container, TimeSpan.FromSeconds(0.2), 0.7f, 0),
                                      new ControlScaleAnimation(currencyIcon, TimeSpan.FromSeconds(0.2), 0.6f, 2.4f),
                                  };
            var animation = new SequentialAnimations(new AnimationGroup { positionAnimation, new ControlOpacityAnimation(container, TimeSpan.FromSeconds(0.3f), 0, 1) },
                                                     shrinkAnimation, new RemoveControlAnimation(container));
            shrinkAnimation.Complete += (s, e) =>
            {
                hud.UpdateMoney();
                SoundManager.Instance.PlayEffect("EarnMoney");
            };

            // Same scroll compensation as in CreateCityAnimation.
            container.Updated += (s, e) =>
            {
                if (!unlockedFromMap && positionAnimation.Position < 1)
                {
                    var offsetNeeded = map.ScrollOffsetInVixels - (Vector2)container.Tag;
                    container.RelativePositionInVixels += offsetNeeded;
                    container.Tag = map.ScrollOffsetInVixels;
                    positionAnimation.Offset(-offsetNeeded);
                }
            };

            return animation;
        }

        public static IAnimation CreateOrbAnimation(Control spawn, MapControl map, int orbCount, HudControl hud, bool unlockedFromMap)
        {
            // All outward flights play together; the homeward group starts only after every
            // outward flight has ended.
            var outwardsAnimations = new List<IAnimation>();
            var backAnimations = new List<IAnimation>();
            // Maps each orb to its outward target, which becomes the start of its homeward flight.
            var orbs = new Dictionary<SpriteControl, Vector2>();

            for (var i = 0; i < orbCount; i++)
            {
                // Orbs are children of the HUD, not the map, so their rest position is in HUD
                // space.
                var orb = new SpriteControl(map.Screen, hud, SpriteSheet.GetSheet("HUD").GetSprite("Orb"))
                          {
                              Color = UIConstants.BlueColor
                          };
                // Rest position, the (0, 0) of every orb path: the centre of the action pane, 12
                // vixels lower. It is converted from absolute pixels and corrected for the scroll
                // of the pane and its parent.
                orb.RelativePositionInVixels = map.ResolutionProvider.PixelToVixel(hud.ActionPane.AbsolutePositionInPixels)
                               - hud.ActionPane.Parent.ScrollOffsetInVixels - hud.ActionPane.ScrollOffsetInVixels
                               + new Vector2(hud.ActionPane.WidthInVixels / 2 - orb.WidthInVixels / 2,
                                             12 + hud.ActionPane.HeightInVixels / 2 - orb.HeightInVixels / 2);
                // Places the orb's centre on the centre of the spawn control, in vixels.
                var spawnPosition = map.ResolutionProvider.PixelToVixel(spawn.AbsolutePositionInPixels)
                                    + 0.5f * new Vector2(spawn.WidthInVixels, spawn.HeightInVixels)
                                    - 0.5f * new Vector2(orb.WidthInVixels, orb.HeightInVixels);
                // Expressed relative to the orb's rest position, the frame the position animations
                // use.
                var relativeSpawnPosition = spawnPosition - orb.RelativePositionInVixels;
                // Spreads the orbs evenly around a circle. With orbCount 4, the angles are 0, π/2,
                // π and 3π/2. Even-indexed orbs fly 70 vixels out and odd-indexed ones 80. An
                // orbCount of 0 creates no orbs and leaves both groups empty.
                var angle = i * (MathHelper.TwoPi / orbCount);
                // Outward starts are staggered by up to 0.2 s.
                var delayBeforeGo = TimeSpan.FromSeconds(_random.NextDouble() * 0.2f);
                var displacement = 70 + i % 2 * 10;
                var target = relativeSpawnPosition + displacement * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                orbs.Add(orb, target);
                var timeToGo = TimeSpan.FromSeconds(0.3f + (float)_random.NextDouble() * 0.5f);
                // Tag slot 0 holds a random pulse phase; setting it to null stops both pulsing and
                // scroll tracking. Slot 1 holds the scroll offset seen on the last update.
                orb.Tag = new object[] { _random.NextDouble(), map.ScrollOffsetInVixels };

                var goOutAnimation = new ControlPositionAnimation(orb, timeToGo, relativeSpawnPosition, target)
                {
                    Delay = delayBeforeGo
                };
                outwardsAnimations.Add(goOutAnimation);

                // The homeward flight takes 0.6 to 0.8 s after a random delay of up to 0.5 s; the
                // outward flight takes 0.3 to 0.8 s.
                timeToGo = TimeSpan.FromSeconds(0.6f + (float)_random.NextDouble() * 0.2f);
                var moveHome = new ControlPositionAnimation(orb, timeToGo, orbs[orb], new Vector2(0, 0))
                {
                    Delay = TimeSpan.FromSeconds(_random.NextDouble() / 2.0f)
                };

                // Clearing the phase once the orb is home stops the Updated handler, so the pop
                // that follows controls scale and opacity alone.
                moveHome.Complete += (s, e) => { ((object[])orb.Tag)[0] = null; };
                var animationGroup = new SequentialAnimations(moveHome,
                                                              new AnimationGroup
                                                                            {
                                                                                new ControlOpacityAnimation(orb, TimeSpan.FromSeconds(0.2), 0.7f, 0),
                                                                                new ControlScaleAnimation(orb, TimeSpan.FromSeconds(0.2), 0.6f, 2.4f),
                                                                            },
                                                              new RemoveControlAnimation(orb));
                // Fires after each orb is removed, so the power counter is refreshed once per orb.
                animationGroup.Complete += (s, e) => { hud.UpdatePower(); };
                backAnimations.Add(animationGroup);
                orb.Updated += (s, e) =>
                {
                    // Active from creation through the outward flight, the waits and the trip
                    // home, until moveHome completes.
                    if (((object[])orb.Tag)[0] != null)
                    {
                        var offset = Convert.ToDouble(((object[])orb.Tag)[0]);
                        // Scale pulses between 0.25 and 0.75, opacity between 0.7 and 1, and
                        // brightness between 0.3 and 0.5. All are driven at 8 radians per second
                        // of game time, offset by the orb's own phase so the orbs do not pulse in
                        // step.
                        orb.Scale = 0.25f + 0.5f * (float)Math.Abs(Math.Cos(offset * 2 + 8 * e.TotalGameTime.TotalSeconds));
                        orb.Opacity = 0.7f + 0.3f * (float)Math.Abs(Math.Sin(offset + 8 * e.TotalGameTime.TotalSeconds));
                        orb.Color = orb.Color.SetBrightness(0.4f + 0.1f * (float)Math.Sin(offset + 8 * e.TotalGameTime.TotalSeconds));
                        if (!unlockedFromMap)
                        {
                            // Moves the orb with the map and shifts moveHome the opposite way, so
                            // the orb still returns to its HUD rest position.
                            var offsetNeeded = map.ScrollOffsetInVixels - (Vector2)((object[])orb.Tag)[1];
                            orb.RelativePositionInVixels += offsetNeeded;
                            moveHome.Offset(-offsetNeeded);
                            ((object[])orb.Tag)[1] = map.ScrollOffsetInVixels;
                        }
                    }
                };
            }

            return new SequentialAnimations(new AnimationGroup(outwardsAnimations.ToArray()), new AnimationGroup(backAnimations.ToArray()));
        }

        /// <summary>
        /// Adds up relative positions from child upward, excluding control itself. If control is
        /// not an ancestor, the walk reaches the root. Scroll offsets are not included.
        /// </summary>
        private static Vector2 GetChildRelativePositionInControlSpace(Control child, Control control)
        {
            var position = Vector2.Zero;
            for (var current = child; current != control && current != null; current = current.Parent)
                position += current.RelativePositionInVixels;
            return position;
        }
    }
}

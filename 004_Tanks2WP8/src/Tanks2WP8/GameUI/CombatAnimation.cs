/*
 * Builds the combat visuals as IAnimation objects: projectiles that fly from a firing control to a
 * target point, hit effects chosen by attacking unit type, and death effects chosen by dying unit
 * type. The public projectile overloads turn a target control into a point, pick a sprite,
 * projectile count, muzzle offset and sound per unit type or perk, and all funnel into the one
 * SetupProjectile that does the positioning, scroll tracking and timing. Hit and death methods
 * gather a sound action plus particle effects per case into an AnimationGroup, and deaths also add
 * a tinted circle sprite from CreateCircleExplosionAnimation. Apart from the projectile fade-out
 * started on completion, nothing here is started, so callers must start the returned animations.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Sounds;
using Tanks2Engine.Perks;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Animations;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI.Effects;

#endregion

namespace Tanks2WP8.GameUI
{
    /// <summary>
    ///   Helper class for creating various visual effects.
    /// </summary>
    public static class CombatAnimation
    {
        private static readonly FastRandom _random = new FastRandom();

        /// <summary>
        ///   Creates an animation for a traveling projectile.
        /// </summary>
        /// <param name="start"> Control to start at. </param>
        /// <param name="end"> Control to end at. </param>
        /// <param name="map"> Map control. </param>
        /// <param name="hud"> HUD control. </param>
        /// <param name="attackingUnitType"> Type of attacking unit. </param>
        /// <returns> Projectile animation. </returns>
        public static IAnimation CreateProjectileAnimation(Control start, Control end, MapControl map, HudControl hud, UnitType attackingUnitType)
        {
            // The target point is the centre of the end control, built from the control's own
            // position and scroll offset plus its parent's. Only these two levels are added, and
            // SetupProjectile builds the start point the same way, so both ends share one
            // coordinate space. Example: a 40x40 control at (100,60) whose parent sits at (0,80),
            // with all scroll offsets zero, gives (20,20)+(100,60)+(0,80) = (120,160).
            var endPosition = new Vector2(end.WidthInVixels, end.HeightInVixels) / 2.0f + end.RelativePositionInVixels +
                              end.ScrollOffsetInVixels + end.Parent.RelativePositionInVixels + end.Parent.ScrollOffsetInVixels;
            // Hands the computed point to the Vector2 overload, which picks the per-unit settings.
            return CreateProjectileAnimation(start, endPosition, map, hud, attackingUnitType);
        }

        /// <summary>
        ///   Creates an animation for a traveling projectile.
        /// </summary>
        /// <param name="start"> Control to start at. </param>
        /// <param name="end"> Control to end at. </param>
        /// <param name="map"> Map control. </param>
        /// <param name="hud"> HUD control. </param>
        /// <param name="perk"> The active perk. </param>
        /// <returns> Projectile animation. </returns>
        public static IAnimation CreateProjectileAnimation(Control start, Control end, MapControl map, HudControl hud, ActivePerk perk)
        {
            // Same centre computation as the unit-type overload, so perk and unit projectiles aim
            // at the same spot on a control.
            var endPosition = new Vector2(end.WidthInVixels, end.HeightInVixels) / 2.0f + end.RelativePositionInVixels +
                              end.ScrollOffsetInVixels + end.Parent.RelativePositionInVixels + end.Parent.ScrollOffsetInVixels;
            // Delegates to the perk overload taking a Vector2 target.
            return CreateProjectileAnimation(start, endPosition, map, hud, perk);
        }

        /// <summary>
        ///   Creates an animation for a traveling projectile.
        /// </summary>
        /// <param name="start"> Control to start at. </param>
        /// <param name="end"> The location to to end at. </param>
        /// <param name="map"> Map control. </param>
        /// <param name="hud"> HUD control. </param>
        /// <param name="attackingUnitType"> Type of attacking unit. </param>
        /// <returns> Projectile animation. </returns>
        public static IAnimation CreateProjectileAnimation(Control start, Vector2 end, MapControl map, HudControl hud, UnitType attackingUnitType)
        {
            // Each unit type picks a SetupProjectile overload. Types that pass only a sprite fire
            // one projectile from the start centre, types with a Vector2 shift that one projectile
            // by a rotated offset, and types with a count fire that many projectiles. All unit
            // shots use a travel time modifier of 1.
            switch (attackingUnitType)
            {
                case UnitType.Commando:
                    // The (20,-10) offset is rotated by the projectile's angle in SetupProjectile,
                    // so the launch point stays on the same side of the shot whatever direction it
                    // is fired in.
                    return SetupProjectile("ProjectileMedium", new Vector2(20, -10), map, hud, start, end, 1, "CommandoAttack");
                case UnitType.Tank:
                    return SetupProjectile("ProjectileMedium", new Vector2(15, -10), map, hud, start, end, 1, "TankAttack");
                case UnitType.FlakCannon:
                    // Two projectiles. With a count of 2, SetupProjectile pushes both away from
                    // the centre line in opposite directions.
                    return SetupProjectile("ProjectileSmall", 2, 20, map, hud, start, end, 1, "AntiairAttack");
                case UnitType.Javelin:
                    return SetupProjectile("ProjectileLarge", map, hud, start, end, 1, "JavelinAttack");
                case UnitType.ThunderArtillery:
                    // Three projectiles: the first stays on the centre line and the other two are
                    // pushed to opposite sides.
                    return SetupProjectile("ProjectileSmall", 3, 20, map, hud, start, end, 1, "ArtilleryAttack");
                case UnitType.Mech:
                    return SetupProjectile("ProjectileSmall", 2, 90, map, hud, start, end, 1, "MechAttack");
                case UnitType.Scout:
                    return SetupProjectile("ProjectileSmall", map, hud, start, end, 1, "ScoutAttack");
                case UnitType.DroneSwarm:
                    // Three laser sprites, spread the same way as the artillery shot.
                    return SetupProjectile("ProjectileLaser", 3, 40, map, hud, start, end, 1, "DroneAttack");
                case UnitType.MDV:
                    return SetupProjectile("ProjectileOrb", map, hud, start, end, 1, "MDVAttack");
                case UnitType.Bomber:
                    // A null sprite makes SetupProjectile fall back to the "Projectile" sprite but
                    // fade it from 0 to 0, so nothing is seen. The sound still plays, and the
                    // animation still lasts the full computed travel time before completing.
                    return SetupProjectile(null, map, hud, start, end, 1, "BomberAttack");
                case UnitType.Medic:
                    // Same invisible-projectile path as the bomber, differing only in the sound
                    // key.
                    return SetupProjectile(null, map, hud, start, end, 1, "MedicAttack");
                default:
                    // Any unit type without a case, a Wall for example, throws, so callers must
                    // not request a projectile for such types.
                    throw new Exception("Unsupported attacking unit type.");
            }
        }

        /// <summary>
        ///   Creates an animation for a traveling projectile.
        /// </summary>
        /// <param name="start"> Control to start at. </param>
        /// <param name="end"> The location to to end at. </param>
        /// <param name="map"> Map control. </param>
        /// <param name="hud"> HUD control. </param>
        /// <param name="perk"> The active perk. </param>
        /// <returns> Projectile animation. </returns>
        public static IAnimation CreateProjectileAnimation(Control start, Vector2 end, MapControl map, HudControl hud, ActivePerk perk)
        {
            // Perk projectiles have no firing unit and no sound, and travel in 0.4 of the usual
            // time, so strikes arrive faster. Heal and Magnet hop from unit to unit.
            switch (perk)
            {
                // Heal and AirStrike share the laser sprite and the shortened travel time; only
                // Magnet uses the orb.
                case ActivePerk.Heal:
                case ActivePerk.AirStrike:
                    return SetupProjectile("ProjectileLaser", map, hud, start, end, 0.4f, null);
                case ActivePerk.Magnet:
                    return SetupProjectile("ProjectileOrb", map, hud, start, end, 0.4f, null);
                default:
                    // Perks with no case throw, as the unit-type overload does.
                    throw new Exception("Unsupported perk type.");
            }
        }

        /// <summary>
        /// Single projectile with no offset: count 1, spacing 0, zero offset.
        /// </summary>
        private static IAnimation SetupProjectile(String sprite, MapControl map, HudControl hud, Control start, Vector2 end, Single travelTimeModifier, String soundEffect)
        {
            return SetupProjectile(sprite, 1, 0, Vector2.Zero, map, hud, start, end, travelTimeModifier, soundEffect);
        }

        /// <summary>
        /// Single projectile shifted by a muzzle offset that is later rotated to match the firing
        /// angle.
        /// </summary>
        private static IAnimation SetupProjectile(String sprite, Vector2 offsetInVixels, MapControl map, HudControl hud, Control start, Vector2 end, Single travelTimeModifier, String soundEffect)
        {
            return SetupProjectile(sprite, 1, 0, offsetInVixels, map, hud, start, end, travelTimeModifier, soundEffect);
        }

        /// <summary>
        /// Several projectiles from the start centre with no muzzle offset.
        /// </summary>
        private static IAnimation SetupProjectile(String sprite, Int32 count, Single spacingInVixels, MapControl map, HudControl hud, Control start, Vector2 end, Single travelTimeModifier, String soundEffect)
        {
            return SetupProjectile(sprite, count, spacingInVixels, Vector2.Zero, map, hud, start, end, travelTimeModifier, soundEffect);
        }

        /// <summary>
        /// Core builder. For each of count projectiles it creates an invisible sprite on the HUD,
        /// centres it on the start control, aims it at end, spreads it sideways for counts of 2 or
        /// 3, and derives its travel time from distance. Each projectile gets its own group of
        /// sound, fade-in and move, and all groups are returned in one AnimationGroup.
        /// </summary>
        private static IAnimation SetupProjectile(String sprite, Int32 count, Single spacingInVixels, Vector2 offsetInVixels, MapControl map, HudControl hud, Control start, Vector2 end, Single travelTimeModifier, String soundEffect)
        {
            // Collects one animation group per projectile; with count 0 the returned group is
            // empty.
            var animations = new List<IAnimation>();
            for (Int32 i = 0; i < count; i++)
            {
                // The sprite is created with the HUD as its parent and starts fully transparent,
                // so it shows only once the fade-in runs. A null sprite name falls back to
                // "Projectile".
                var projectile =
                    new SpriteControl(map.Screen, hud, SpriteSheet.GetSheet("HUD").GetSprite(sprite ?? "Projectile"))
                        {
                            Opacity = 0.0f
                        };
                // Places the sprite so its centre sits on the start control's centre: subtract
                // half the sprite's size, then add half the start size and the start control's and
                // its parent's positions and scroll offsets. Example: a 16x16 sprite and a 40x40
                // start control at (100,60) with zero offsets give -(8,8)+(20,20)+(100,60) =
                // (112,72).
                projectile.RelativePositionInVixels = -new Vector2(projectile.WidthInVixels, projectile.HeightInVixels) / 2.0f +
                                                      new Vector2(start.WidthInVixels, start.HeightInVixels) / 2.0f +
                                                      start.RelativePositionInVixels + start.ScrollOffsetInVixels +
                                                      start.Parent.RelativePositionInVixels + start.Parent.ScrollOffsetInVixels;
                // Tag holds the map scroll offset last seen by this projectile; the Updated
                // handler reads it as a Vector2, so it must be set before the first update.
                projectile.Tag = map.ScrollOffsetInVixels;
                // The projectile belongs to the HUD, not the map, so on each update it is moved by
                // however far the map scrolled since the last update and keeps flying over the
                // same map spot. Example: the offset goes from (0,0) to (-30,0), so the sprite
                // moves 30 vixels left and Tag becomes (-30,0).
                projectile.Updated += delegate
                    {
                        projectile.RelativePositionInVixels += map.ScrollOffsetInVixels - ((Vector2)projectile.Tag);
                        projectile.Tag = map.ScrollOffsetInVixels;
                    };
                // Turns the target centre into the top-left position the sprite must reach for its
                // centre to land on end, matching how the start position was centred.
                var endPosition = end - new Vector2(projectile.WidthInVixels, projectile.HeightInVixels) / 2.0f;
                // Points the sprite from its start position toward the target before any offset is
                // applied.
                projectile.Angle = (Single)AnimationHelpers.AngleBetween(endPosition, projectile.RelativePositionInVixels);
                Single spacingInVixelsModifier = 20.0f;
                // Rotates the muzzle offset by the firing angle and adds it. A zero offset leaves
                // the position unchanged.
                projectile.RelativePositionInVixels += RotateVector2(offsetInVixels, projectile.Angle);
                // Only counts of 2 and 3 get a sideways shift. With 3, index 0 stays on the centre
                // line; with any other count no projectile is shifted, so extra projectiles would
                // lie on top of each other.
                if (count == 2 || (count == 3 && i > 0))
                {
                    // The plus and minus PiOver2 terms and the added PiOver2 cancel to Angle for
                    // odd indices and sum to Angle + Pi for even ones. Example with count 3: index
                    // 1 moves 20 vixels along Angle and index 2 moves 20 vixels along Angle + Pi,
                    // putting them on opposite sides.
                    Single offsetAngle = projectile.Angle + (i % 2 != 0 ? (-MathHelper.PiOver2) : MathHelper.PiOver2) + MathHelper.PiOver2;
                    // The push size is the fixed 20 vixels in spacingInVixelsModifier; the
                    // spacingInVixels argument is not read anywhere in this method.
                    projectile.RelativePositionInVixels += spacingInVixelsModifier*new Vector2((Single)Math.Cos(offsetAngle), (Single)Math.Sin(offsetAngle));
                    // Re-aims each shifted projectile at the shared endPosition, so the spread
                    // shots converge on one point instead of flying parallel.
                    projectile.Angle = (Single)AnimationHelpers.AngleBetween(endPosition, projectile.RelativePositionInVixels);
                }
                // Straight-line distance in vixels from the projectile's final start position to
                // its landing position.
                var speedRelativeToDisplay = Vector2.Distance(projectile.RelativePositionInVixels, endPosition);
                // Divides the distance by the HUD's vertical size in vixels, so travel time scales
                // with screen size rather than raw distance.
                var widthPercentage = speedRelativeToDisplay / hud.ResolutionProvider.SizeInVixels.Y;
                // Three seconds for a distance equal to the HUD height, scaled by the modifier.
                // Example: 400 vixels on an 800-vixel-high HUD gives 0.5 * 3 = 1.5 s, or 0.6 s
                // with the perk modifier 0.4. A zero distance gives a zero duration.
                var duration = (3 * widthPercentage) * travelTimeModifier;
                
                
             
                // Each projectile's group holds its own sound action, so a three-projectile shot
                // plays the effect three times. The fade-in ends at 0 for a null sprite, keeping
                // fallback projectiles invisible.
                var animation = new AnimationGroup(
                    new ActionAnimation(() =>
                        {
                            SoundManager.Instance.PlayEffect(soundEffect);
                        }),
                        new ControlOpacityAnimation(projectile, TimeSpan.FromSeconds(0.15), 0.0f, sprite == null ? 0.0f : 1.0f),
                        new ControlPositionAnimation(projectile, TimeSpan.FromSeconds(duration), Vector2.Zero, endPosition - projectile.RelativePositionInVixels));
                // On arrival a new group fades the sprite out over 0.15 s and removes it from the
                // HUD. This group is started here and is not part of the returned animation, so
                // cleanup runs even though callers only see the flight.
                animation.Complete += delegate
                    {
                        new AnimationGroup(
                            new ControlOpacityAnimation(projectile, TimeSpan.FromSeconds(0.15), sprite == null ? 0.0f : 1.0f, 0.0f),
                            new RemoveControlAnimation(projectile)).Start();
                    };
                // Gathers this projectile's flight so every projectile is driven by the single
                // returned group.
                animations.Add(animation);
            }
            return new AnimationGroup(animations.ToArray());
        }

        /// <summary>
        /// Standard 2D rotation of a point about the origin by radians. Example: (20,-10) rotated
        /// by Pi/2 gives (20*0 - (-10)*1, 20*1 + (-10)*0) = (10,20).
        /// </summary>
        static Vector2 RotateVector2(Vector2 point, Single radians)
        {
            Single cosAngle = (Single)Math.Cos(radians);
            Single sinAngle = (Single)Math.Sin(radians);

            return new Vector2(point.X * cosAngle - point.Y * sinAngle, point.X * sinAngle + point.Y * cosAngle);
        }

        /// <summary>
        ///   Creates an animation for a projectile hitting a unit.
        /// </summary>
        /// <param name="control"> Control, usually the target. </param>
        /// <param name="attackingUnit"> Attacking unit. </param>
        /// <param name="offset"> Optional offset. </param>
        /// <returns> Hit animation. </returns>
        public static IAnimation CreateProjectileHitAnimation(Control control, UnitType attackingUnit, Vector2? offset = null)
        {
            // Each case adds a sound action plus particle effects. Most cases share the same
            // smoke, fireball, explosion and spark set and differ only in sound key and explosion
            // arguments.
            var animations = new List<IAnimation>();

            // Unit types without a case, a Wall for example, add nothing, so an empty group comes
            // back instead of an exception.
            switch (attackingUnit)
            {
                // Bomber hit: generic "Hit" sound, and an explosion at scale 1.0 with both colours
                // white.
                case UnitType.Bomber:
   
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("Hit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Same generic sound as the bomber, but the explosion runs from green to yellow
                // with 5 as its last argument.
                case UnitType.Commando:
                    
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("Hit");

                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 1.0f, Color.Green, Color.Yellow, 5){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Like the bomber but with a smaller 0.75 explosion.
                case UnitType.Tank:
                    
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("Hit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 0.75f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Uses a lighter spark sound and a white-to-cyan explosion.
                case UnitType.FlakCannon:
                    
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("HitSmallSpark");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 0.8f, Color.White, Color.Cyan, 3){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Javelin hit has its own sound and a larger 1.3 explosion.
                case UnitType.Javelin:
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("JavelinHit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 1.3f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                case UnitType.ThunderArtillery:

                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("Hit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 0.8f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Generic hit sound, 0.7 explosion with 5 as its last argument.
                case UnitType.Mech:
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("Hit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 0.7f, Color.White, Color.White, 5){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Smallest explosion of the unit hits, at 0.4, with its own small-hit sound.
                case UnitType.Scout:
                    
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("HitSmall");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 0.4f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break; 
                case UnitType.DroneSwarm:

                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("Hit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    // Explosion colours are pure green and the same green passed through
                    // SetBrightness(0.5f).
                    animations.Add(new ExplosionParticleEffect(control, 0.5f, new Color(0,255,0), new Color(0,255,0).SetBrightness(0.5f), 2){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // MDV hit layers two explosions: a large white one lasting 0.25 s and a smaller
                // grey one from (155,155,155) to its half-brightness version.
                case UnitType.MDV:
                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("MDVHit");
                            }));
                    animations.Add(new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)});
                    animations.Add(new ExplosionParticleEffect(control, 1.5f, Color.White, Color.White, 4){Duration = TimeSpan.FromSeconds(0.25f)});
                    animations.Add(new ExplosionParticleEffect(control, 0.8f, new Color(155,155,155), new Color(155,155,155).SetBrightness(0.5f), 2){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)});
                    break;
                // Medic hit has no smoke, fireball or sparks: just a white-to-green explosion and
                // a heal effect lasting 0.5 s.
                case UnitType.Medic:

                    animations.Add(new ActionAnimation(
                        () =>
                            {
                                SoundManager.Instance.PlayEffect("MedicHit");
                            }));
                    animations.Add(new ExplosionParticleEffect(control, 0.8f, Color.White, Color.Green, 3){Duration = TimeSpan.FromSeconds(0.35f)});
                    animations.Add(new HealParticleEffect(control){Duration = TimeSpan.FromSeconds(0.5f)});
                    break;
            }
            // The optional offset is copied only to entries that are ParticleEffectAnimation
            // instances, so sound actions are unchanged. When no offset is passed, each effect
            // keeps its own default.
            if (offset.HasValue)
            {
                foreach (var animation in animations)
                {
                    if (animation is ParticleEffectAnimation)
                        ((ParticleEffectAnimation)animation).Offset = offset.Value;
                }
            }
            // All collected effects come back as one group; the caller must start it.
            return new AnimationGroup(animations.ToArray());
        }

        /// <summary>
        ///   Creates an animation for a unit death.
        /// </summary>
        /// <param name="control"> Dying unit's control. </param>
        /// <param name="dyingUnit"> The dying unit. </param>
        /// <returns> The death animation. </returns>
        public static IAnimation CreateDeathAnimation(Control control, UnitType dyingUnit)
        {
            // Each case adds one inner group holding a death sound, a circle explosion sprite and
            // the standard smoke, fireball, explosion and spark effects. Types without a case give
            // an empty group.
            var animations = new List<IAnimation>();

            switch (dyingUnit)
            {
                // Vehicle death sound with a white circle explosion at full scale.
                case UnitType.Bomber:
                    
                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");         }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                // Uses the humanoid death sound; the visuals match the vehicle cases.
                case UnitType.Commando:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathHumanoid");       }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                case UnitType.Tank:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                case UnitType.FlakCannon:
                    
                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                case UnitType.Javelin:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                case UnitType.ThunderArtillery:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                case UnitType.Mech:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                // Scout shares the humanoid death sound with the commando.
                case UnitType.Scout:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathHumanoid");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                // The only death case with a non-white circle: pure green.
                case UnitType.DroneSwarm:
                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, new Color(0,255,0), 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                case UnitType.MDV:
                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                // Medic death uses the vehicle sound key, not the humanoid one.
                case UnitType.Medic:
                    
                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathVehicle");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    break;
                // Wall has a death case but no projectile or hit case; its death plays its own
                // "DeathWall" sound.
                case UnitType.Wall:

                    animations.Add(new AnimationGroup(
                                       new ActionAnimation(
                                           () =>
                                               {
                                                   SoundManager.Instance.PlayEffect("DeathWall");           }),
                                       CreateCircleExplosionAnimation(control, Color.White, 1.0f),
                                       new SmokeParticleEffect(control){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new FireballParticleEffect(control, true){Duration = TimeSpan.FromSeconds(0.4f)},
                                       new ExplosionParticleEffect(control, 1.0f, Color.White, Color.White, 1){Duration = TimeSpan.FromSeconds(0.35f)},
                                       new SparkParticleEffect(control){Duration = TimeSpan.FromSeconds(0.3f)}));
                    
                    break;
            }
            // Wraps the single inner group, or nothing for unlisted types, in the returned group.
            return new AnimationGroup(animations.ToArray());
        }

        /// <summary>
        ///   Creates a circle explosion animation.
        /// </summary>
        /// <param name="parent">Parent control.</param>
        /// <param name="color">Color of animation.</param>
        /// <param name="scale">Scale of animation, 1.0f means it fills the parent control.</param>
        /// <returns>Animation.</returns>
        private static IAnimation CreateCircleExplosionAnimation(Control parent, Color color, Single scale)
        {
            // Unlike the projectiles, the circle sprite is added as a child of the given control,
            // so its position below is in that control's local space and no scroll offsets are
            // needed. It starts transparent.
            var sprite =
                new SpriteControl(parent.Screen, parent, SpriteSheet.GetSheet("HUD").GetSprite("CircleExplosion"))
                    {
                        Opacity = 0.0f
                    };
            // Tints the circle sprite; every death case except DroneSwarm passes white.
            sprite.Color = color;
            // Centres the sprite inside the parent. Example: a 64x64 parent and a 32x32 sprite
            // give (32-16, 32-16) = (16,16).
            sprite.RelativePositionInVixels = new Vector2(parent.WidthInVixels/2.0f - sprite.WidthInVixels/2.0f,
                                                          parent.HeightInVixels/2.0f - sprite.HeightInVixels/2.0f);
            // The sprite grows from scale 0 to scale over 0.5 s while fading in over 0.1 s. The
            // sequential part waits 0.4 s, fades out over 0.1 s and then removes the sprite, so it
            // disappears about when the growth ends and is not left attached to the parent
            // control.
            return new AnimationGroup(
                new ControlScaleAnimation(sprite, TimeSpan.FromSeconds(0.5), 0.0f, scale),
                new ControlOpacityAnimation(sprite, TimeSpan.FromSeconds(0.1), 0.0f, 1.0f),
                new SequentialAnimations(
                    new ControlOpacityAnimation(sprite, TimeSpan.FromSeconds(0.1), 1.0f, 0.0f)
                        {Delay = TimeSpan.FromSeconds(0.4)},
                    new RemoveControlAnimation(sprite)));
        }
    }
}

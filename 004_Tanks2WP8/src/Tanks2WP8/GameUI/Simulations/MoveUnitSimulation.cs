/*
 * Plays back one move-unit action as a chain of animations. The constructor looks up the unit and
 * finds its path through the turn builder. The iterator Animations then yields one step at a time:
 * it scrolls to the unit, starts dust and a looping movement sound, and for each path step rotates
 * the unit if its facing changes, then moves it to the next cell through the midpoint. Each step's
 * timing comes from the unit's move range and the terrain costs of the two cells. After the path
 * come capture feedback and, if the action has an attack target, the projectile, then each
 * defender's hit, death and return-fire sequence, all combined into one group. The code after each
 * yield runs only when the enumerator advances, so later steps read the position and rotation that
 * earlier steps left on the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneLor.Animations;
using MelneLor.Controls;
using MelneLor.Sounds;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.Menus;
using Tanks2Engine.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Tanks2WP8.GameUI.Simulations
{
    public class MoveUnitSimulation : AnimationChain
    {
        #region Fields
        /// <summary>
        /// Kept in a field so that both the screen-exit handler and the end of the iterator can
        /// fade out the same instance.
        /// </summary>
        SoundEffectInstance _movementSoundEffect;
        /// <summary>
        /// Compared with the unit's owner before playing the dialog line, and used as the index
        /// into combat earnings.
        /// </summary>
        readonly int _playerIndex;
        readonly int _currentPlayer;
        readonly UnitControl _control;
        /// <summary>
        /// Computed once in the constructor, from the turn builder's state at that moment.
        /// </summary>
        readonly List<MovementDirection> _path;
        readonly Unit _unit;
        readonly MapControl _map;
        readonly HudControl _hud;
        readonly MoveUnitAction _action;
        readonly TurnBuilder _turnBuilder;
        #endregion
        #region Constructors
        public MoveUnitSimulation(UnitControl control, TurnBuilder turnBuilder, MoveUnitAction action, MapControl map, int currentPlayer, int playerIndex, HudControl hud)
        {
            _turnBuilder = turnBuilder;
            _action = action;
            _map = map;
            _control = control;
            _currentPlayer = currentPlayer;
            _playerIndex = playerIndex;
            _hud = hud;

            _unit = turnBuilder.GetUnitById(action.UnitId);
            // The assert only reports a missing unit; FindPath is still called with whatever the
            // lookup returned.
            Logger.Instance.Assert(_unit != null, "MoveUnitSimulation couldn't find unit");

            _path = MovementLogic.FindPath(turnBuilder, _unit, action.Destination);
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Maps a unit type to the name of its movement sound. Several vehicle types share
        /// "VehicleMove". The caller checks the returned instance for null before using it.
        /// </summary>
        SoundEffectInstance GetMovementSound(UnitType type)
        {
            string name = string.Empty;
            switch (type)
            {
                case UnitType.Bomber:
                    name = "BomberMove";
                    break;
                case UnitType.Commando:
                    name = "CommandoMove";
                    break;
                case UnitType.DroneSwarm:
                    name = "DroneMove";
                    break;
                case UnitType.MDV:
                case UnitType.ThunderArtillery:
                case UnitType.Javelin:
                case UnitType.Scout:
                case UnitType.Tank:
                    name = "VehicleMove";
                    break;
                case UnitType.Mech:
                    name = "MechMove";
                    break;
                case UnitType.Medic:
                    name = "MedicMove";
                    break;
                // Flak cannons share the sound named for scouts. Scouts themselves use the vehicle
                // sound.
                case UnitType.FlakCannon:
                    name = "ScoutMove";
                    break;
            }
            return SoundManager.Instance.GetSoundEffectInstance(name);
        }
        #endregion
        protected override IEnumerable<IAnimation> Animations()
        {
            // pos and angle track the unit's cell and facing from step to step, separately from
            // the control's animated values.
            MapPosition pos = _unit.Position;
            float angle = _control.Rotation;

            // Scrolls to the unit first, so the move starts on screen.
            yield return AnimationHelpers.ScrollMapPositionOnScreen(_control.Position, _map);
            
            DustParticleEffect dustParticleEffect = new DustParticleEffect(_control, _action.GetUnitType(_turnBuilder));
            dustParticleEffect.Start();

            _control.IsMoving = true;

            _movementSoundEffect = GetMovementSound(_action.GetUnitType(_turnBuilder));
            if (_movementSoundEffect != null)
            {
                _movementSoundEffect.IsLooped = true;
                SoundManager.Instance.FadeIn(_movementSoundEffect);

                // If the screen exits mid-move, this handler fades out the looping sound;
                // otherwise the loop would keep playing.
                _hud.Screen.Exit += delegate(object s, EventArgs e)
                {
                    if (_movementSoundEffect != null && _movementSoundEffect.State == SoundState.Playing)
                    {
                        SoundManager.Instance.FadeOut(_movementSoundEffect);
                    }
                };
            }

            // The dialog line plays only when the unit actually moves and belongs to _playerIndex.
            if (_path.Count > 0 && _control.Unit.Owner == _playerIndex)
            {
                SoundManager.Instance.PlayEffect(UnitInfo.GetDialogEffect(_control.Unit.Type));
            }

            

            foreach (MovementDirection direction in _path)
            {
                MapPosition destPosition = pos;

                float newAngle = angle;

                // Each direction moves one cell. Left faces -pi/2 and Right faces pi/2.
                switch (direction)
                {
                    case MovementDirection.Up:
                        // Up subtracts one from Y, as in the engine's MovementLogic, and faces the
                        // unit at angle pi. Down adds one to Y and faces angle 0.
                        destPosition.Y -= 1;
                        newAngle = (float)Math.PI;
                        break;
                    case MovementDirection.Left:
                        destPosition.X -= 1;
                        newAngle = (float)-Math.PI / 2;
                        break;
                    case MovementDirection.Right:
                        destPosition.X += 1;
                        newAngle = (float)Math.PI / 2;
                        break;
                    case MovementDirection.Down:
                        destPosition.Y += 1;
                        newAngle = 0;
                        break;
                }


                // Base seconds per step, looked up by the unit type's move range. The keys cover
                // ranges 0 to 12, and range 0 gives a zero duration.
                var speeds = new Dictionary<int, float>()
                {
                    {0, 0.0f},
                    {1, 1.1f},
                    {2, 1.0f},
                    {3, 0.7f},
                    {4, 0.65f},
                    {5, 0.6f},
                    {6, 0.5f},
                    {7, 0.4f},
                    {8, 0.3f},
                    {9, 0.2f},
                    {10, 0.19f},
                    {11, 0.18f},
                    {12, 0.17f}
                };

                // Each half of the step is scaled by the cost of the cell it crosses. For example,
                // range 5 gives 0.6; a current cost of 1 and a destination cost of 2 give 0.3 s to
                // the midpoint, 0.6 s from there, and 1.2 s for any turn.
                var currWeight = UnitInfo.GetMovementCost(_control.Unit.Type, _turnBuilder.Game.Map[_control.Position], _control.Unit.Flags);
                var destWeight = UnitInfo.GetMovementCost(_control.Unit.Type, _turnBuilder.Game.Map[destPosition], _control.Unit.Flags);
                var animationLength = speeds[UnitInfo.GetUnitInfo(_control.Unit.Type).MoveRange];

                // Compares against the tracked angle rather than the control's rotation, and skips
                // the turn when the facing is unchanged.
                if (Math.Abs(angle - newAngle) > 0.0001)
                {
                    yield return new UnitControlRotationAnimation(_control, angle, newAngle, TimeSpan.FromSeconds(2.0f * animationLength));
                }

                List<IAnimation> animations = new List<IAnimation>();

                Vector2 newPosition = _map.GetCellPositionInVixels(destPosition);

                // The scroll to the destination is grouped with the movement sequence and yielded
                // as one AnimationGroup.
                animations.Add(AnimationHelpers.ScrollMapPositionOnScreen(destPosition, _map));

                // Move the sprite on a curve from the midpoint between the current tile and the target tile
                Vector2 start = _map.GetCellPositionInVixels(pos) - _control.RelativePositionInVixels;
                // Start and end are cell positions offset by the control's current relative
                // position. Splitting at the midpoint lets the dust switch to the destination
                // terrain halfway through the step.
                Vector2 end = newPosition - _control.RelativePositionInVixels;
                Vector2 mid = GameOptionHelpers.MidPoint(start, end);

                animations.Add(
                new SequentialAnimations
                (
                    new Tanks2WP8.Core.Animations.ActionAnimation(delegate
                    {
                        // _control.Position still holds the old cell here, so the dust matches the
                        // terrain being left.
                        dustParticleEffect.SetDustType(_turnBuilder.Game.Map[_control.Position]);
                    }),
                    new ControlPositionAnimation(_control, TimeSpan.FromSeconds(0.5F * animationLength * currWeight), start, mid) { EaseFunction = EaseFunction.Lerp },
                    new Tanks2WP8.Core.Animations.ActionAnimation(() => dustParticleEffect.SetDustType(_turnBuilder.Game.Map[destPosition])),
                    new ControlPositionAnimation(_control, TimeSpan.FromSeconds(0.5F * animationLength * destWeight), mid, end) { EaseFunction = EaseFunction.Lerp }
                ));

                yield return new AnimationGroup(animations.ToArray());

                // Only after the step finishes do the control and the locals move on, so the next
                // step's terrain lookups and rotation test start from this cell.
                _control.Position = destPosition;
                pos = destPosition;
                angle = newAngle;
            }

            // Runs after the last path step, or at once when the path is empty.
            _control.IsMoving = false;
            dustParticleEffect.Stop();

            // Check to see if we should have stopped the movement sound.  This handles the case where the user fast-forwarded
            // through the rest of the game--in which case, the movement sound should have stopped in the middle of its movement,
            // rather than playing in its entirety (as it looks pretty weird hearing a mech stomping even after it's stopped)
            if (_movementSoundEffect != null)
            {
                SoundManager.Instance.FadeOut(_movementSoundEffect);
            }

            // Play some flavor effect if the unit was moved onto a capture point
            CaptureResult captureResult = _action.GetCapturedType(_turnBuilder);
            // Barracks and City captures play the same sound and orb. The orb is shown only when
            // the current player is the one at this device.
            if (captureResult != null)
            {
                // Only Barracks and City captures produce feedback; any other terrain type does
                // nothing.
                switch (captureResult.TerrainType)
                {
                    case TerrainType.Barracks:
                        {
                            SoundManager.Instance.PlayEffect("CaptureBarracks");

                            // Show the gold orb animation if you captured something of value
                            if (_currentPlayer == _playerIndex)
                            {
                                ScoreAnimations.CreateOrbAnimation(_control, _map, captureResult.PowerEarned, _hud, false).Start();
                            }
                            break;
                        }
                    case TerrainType.City:
                        {
                            SoundManager.Instance.PlayEffect("CaptureBarracks");

                            // Show the gold orb animation if you captured something of value
                            if (_currentPlayer == _playerIndex)
                            {
                                ScoreAnimations.CreateOrbAnimation(_control, _map, captureResult.PowerEarned, _hud, false).Start();
                            }
                            break;
                        }
                }
            }

            // Now execute the attack
            if (_action.AttackTarget != null)
            {
                // pos is the final cell of the path, so the attack starts from where the unit
                // stopped.
                Vector2 enemyPosition = AnimationHelpers.PositionFromMapTarget(_action.AttackTarget.Value, _map);
                Vector2 attackerPosition = AnimationHelpers.PositionFromMapTarget(pos, _map);

                // get the angle from the defender's position to the attacker's position
                float angleToTarget = (float)AnimationHelpers.AngleBetween(enemyPosition, attackerPosition);

                // Turns only when the facing differs from the target angle by more than 0.001
                // radians.
                if (MathHelper.Distance(_control.Rotation, angleToTarget) > 0.001)
                {
                    // Rotate to face the target
                    yield return new UnitControlRotationAnimation(_control, _control.Rotation, angleToTarget, TimeSpan.FromSeconds(.5));
                }

                // Get the main attack
                AttackType attackType = _action.GetAttackType(_turnBuilder);

                // Create the main projectile
                yield return CombatAnimation.CreateProjectileAnimation(_control, enemyPosition, _map, _hud, _action.GetUnitType(_turnBuilder));

                List<IAnimation> attackAnimationGroups = new List<IAnimation>();

                // Lists every cell the attack covers. Each defender's cell is removed as its
                // result is handled, which leaves the cells that get extra hits with no unit
                // attached.
                List<MapPosition> attackPositions = CombatLogic.GetAttackPositions(_turnBuilder, _control.Unit.Type,
                                                        _action.Destination, _action.AttackTarget.Value).Positions().ToList();

                // Builds one ordered sequence per combat result: the hit on the defender, then its
                // death if it was killed, then return fire if it damaged the attacker.
                foreach (CombatResult result in _action.GetCombatResults(_turnBuilder))
                {
                    Control attacker = _control;
                    UnitControl defender = _map.FindUnitControl(result.Defender.Id);
                    attackPositions.Remove(defender.Position);

                    List<IAnimation> attackAnimations = new List<IAnimation>();

                    IAnimation main = CombatAnimation.CreateProjectileHitAnimation(defender, _action.GetUnitType(_turnBuilder), null);
                    // The HP change appears when the hit finishes, and only when the damage is not
                    // zero.
                    main.Complete += delegate(object s, EventArgs e)
                    {
                        // Damage
                        if (result.DamageToDefender != 0)
                        {
                            ScoreAnimations.CreateHpAnimation(defender.RelativePositionInVixels + defender.ScrollOffsetInVixels, _map, _hud, -result.DamageToDefender, result.IsCriticalAttack, false).Start();
                        }
                    };
                    attackAnimations.Add(main);

                    // Death with corresponding power gained (before we do anything, so power orbs don't stack on top of death)
                    if (result.DefenderKilled)
                    {
                        IAnimation defenderDeath = CombatAnimation.CreateDeathAnimation(defender, defender.Unit.Type);
                        defenderDeath.Complete += delegate(object s, EventArgs e)
                        {
                            // Earnings are read at index _playerIndex; an orb or money animation
                            // appears only for a positive amount.
                            if (result.EarningsOnDefender.Power[_playerIndex] > 0)
                            {
                                ScoreAnimations.CreateOrbAnimation(defender, _map, result.EarningsOnDefender.Power[_playerIndex], _hud, false).Start();
                            }
                            if (result.EarningsOnDefender.Money[_playerIndex] > 0)
                            {
                                ScoreAnimations.CreateMoneyAnimation(defender.RelativePositionInVixels + defender.ScrollOffsetInVixels, _map, _hud, false).Start();
                            }
                        };

                        attackAnimations.Add(defenderDeath);
                    }

                    if (result.DamageToAttacker != 0)
                    {
                        // Reverses the direction so the defender faces the attacker. This
                        // overwrites the angle used for the attacker's turn.
                        angleToTarget = (float)AnimationHelpers.AngleBetween(attackerPosition, enemyPosition);
                        if (MathHelper.Distance(defender.Rotation, angleToTarget) > 0.001)
                        {
                            // Rotate to face the target
                            attackAnimations.Add(new UnitControlRotationAnimation(
                                                        defender,
                                                        defender.Rotation,
                                                        angleToTarget,
                                                        TimeSpan.FromSeconds(.5)));
                        }

                        // Create the main projectile back to the attacker
                        IAnimation attackBack = CombatAnimation.CreateProjectileAnimation(defender, attacker, _map, _hud, defender.Unit.Type);
                        attackAnimations.Add(attackBack);

                        // Turns the defender back to angle 0 after its return shot.
                        if (MathHelper.Distance(defender.Rotation, angleToTarget) > 0.001)
                        {
                            // Rotate facing back up again
                            attackAnimations.Add(new UnitControlRotationAnimation(
                                                                        defender,
                                                                        angleToTarget,
                                                                        0,
                                                                        TimeSpan.FromSeconds(.5)));
                        }

                        // hit the main attack on the attacker
                        IAnimation attackerHit = CombatAnimation.CreateProjectileHitAnimation(attacker, defender.Unit.Type, null);
                        attackerHit.Complete += delegate(object s, EventArgs e)
                        {
                            // Damage
                            ScoreAnimations.CreateHpAnimation(attacker.RelativePositionInVixels + attacker.ScrollOffsetInVixels, _map, _hud, -result.DamageToAttacker, result.IsCriticalAttackBack, false).Start();
                        };

                        attackAnimations.Add(attackerHit);

                        // Handle case where this attack killed the attacker:
                        if (result.AttackerKilled)
                        {
                            // The attacker's death uses the action's unit type, and its earnings
                            // are also read at index _playerIndex.
                            IAnimation attackerDeath = CombatAnimation.CreateDeathAnimation(attacker, _action.GetUnitType(_turnBuilder));
                            attackerDeath.Complete += delegate(object s, EventArgs e)
                            {
                                if (result.EarningsOnAttacker.Power[_playerIndex] > 0)
                                {
                                    ScoreAnimations.CreateOrbAnimation(attacker, _map, result.EarningsOnAttacker.Power[_playerIndex], _hud, false).Start();
                                }
                                if (result.EarningsOnAttacker.Money[_playerIndex] > 0)
                                {
                                    ScoreAnimations.CreateMoneyAnimation(attacker.RelativePositionInVixels + attacker.ScrollOffsetInVixels, _map, _hud, false).Start();
                                }
                            };

                            attackAnimations.Add(attackerDeath);
                        }
                    }

                    // Each defender's sequence becomes one entry in the group yielded below.
                    attackAnimationGroups.Add(new SequentialAnimations(attackAnimations.ToArray()));
                }

                // Rotate back to 0
                if (_control.Rotation != 0.0f)
                {
                    yield return new UnitControlRotationAnimation(
                                                        _control,
                                                        _control.Rotation,
                                                        0,
                                                        TimeSpan.FromSeconds(.5));
                }

                // Medics get no extra hit animations on the attack cells left without a defender.
                if (_action.GetUnitType(_turnBuilder) != UnitType.Medic)
                {
                    // create the others
                    foreach (MapPosition attackPos in attackPositions)
                    {
                        attackAnimationGroups.Add(
                                    CombatAnimation.CreateProjectileHitAnimation(
                                        _control, _action.GetUnitType(_turnBuilder), AnimationHelpers.RelativeControlPositionFromMapTarget(_control, _control.Position, attackPos, _map)));
                    }
                }

                // An empty group is skipped, so an attack with no results and no extra cells
                // yields nothing here.
                if (attackAnimationGroups.Count > 0)
                {
                    yield return new AnimationGroup(attackAnimationGroups.ToArray());
                }

            }
        }
    }
}

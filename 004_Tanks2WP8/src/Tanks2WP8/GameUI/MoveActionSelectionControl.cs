/*
 * Lets the player choose what a unit does after a move: use its attack (which for some unit types
 * is a heal or a magnet) on a target, or defend. A copy of the unit placed at the move destination
 * gives the reachable attack positions and the ones that do damage. Switching modes rewrites the
 * AttackTarget of the shared MoveUnitAction and, in attack mode, shows a target overlay. Submit, a
 * double tap in defend mode or a confirmed target raise MoveComplete with the action, while cancel
 * raises it with null.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Units;
using MelneLor.Controls;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.Constants;
using Tanks2Engine.Maps;
using Microsoft.Xna.Framework.Graphics;
using MelneLor.Animations;
using MelneLor.Misc;
using Tanks2Engine;


namespace Tanks2WP8.GameUI
{
    public class MoveActionSelectionControl : SelectActionControlBase
    {
        private ActionButton AttackButton { get; set; }
        private ActionButton DefendButton { get; set; }
  
        public event EventHandler<MoveEventArgs> MoveComplete;

        private readonly TurnBuilder _turnBuilder;
        private readonly MoveUnitAction _action;
        /// <summary>
        /// Starts as None, the enum's zero value, so the first SetMode call always takes effect.
        /// </summary>
        private ActionMode _mode;

        private readonly MapPositionSet _attackPositions;
        private readonly UnitControl _unitControl;
        private readonly Unit _unit;

        private SelectAttackTargetOverlay _targetOverlay;
        private readonly MapPositionSet _attackPositionsThatDoDamage;
        private TimeSpan? _lastTapTime;
        private readonly UnitInfoControl _unitInfoControl;
        private readonly UnitInfo _unitInfo;
        
        

        public MoveActionSelectionControl(MapControl map, TurnBuilder turnBuilder, MoveUnitAction action, Unit unit)
            : base(map)
        {
            // The copy is given the destination so attack ranges come from where the unit will
            // stand; the map's unit control and the info panel use the unit passed in.
            _unit = unit.Clone();
            _unit.Position = action.Destination;
            _turnBuilder = turnBuilder;
            _action = action;
            _attackPositions = _turnBuilder.Game.Map.GetPositionSet();
            _attackPositionsThatDoDamage = _turnBuilder.Game.Map.GetPositionSet();

            _unitInfo = UnitInfo.GetUnitInfo(_unit.Type);

            AttackButton = new ActionButton(map.Screen, BottomContainer, SpriteSheet.GetSheet("HUD").GetSprite(GetAttackSprite(_unitInfo.AttackType))) { RelativePositionInVixels = new Vector2(90, 39) };
            AttackButton.Clicked += (s, e) => SetMode(ActionMode.Attack);

            DefendButton = new ActionButton(map.Screen, BottomContainer, SpriteSheet.GetSheet("HUD").GetSprite("Attack_DefendIcon")) { RelativePositionInVixels = new Vector2(AttackButton.WidthInVixels + AttackButton.RelativePositionInVixels.X - 4, 39) };
            DefendButton.Clicked += (s, e) => SetMode(ActionMode.Defend);

            CancelButton.Clicked += (s, e) => HandleCancel();
            SubmitButton.Clicked += (s, e) => HandleSubmit();

            // This replaces the empty set assigned above. The damage set below stays empty when
            // there are no attack positions.
            _attackPositions = CombatLogic.GetPossibleAttackPositions(turnBuilder.Game.Map, action.Destination, _unit.Type);

            MapPosition? startingTarget = null;

            // With no damaging position the action gets no target and the control opens in defend
            // mode; the attack button can still switch to attack mode.
            if(_attackPositions.Count > 0)
            {
                _attackPositionsThatDoDamage = CombatLogic.GetAttackPositionsThatDoDamage(turnBuilder, _attackPositions, _unit);

                if(_attackPositionsThatDoDamage.Count > 0)
                {
                    startingTarget = _attackPositionsThatDoDamage.Positions().First();
                    _action.AttackTarget = startingTarget.Value;
                }
            }

            SetMode(startingTarget.HasValue ? ActionMode.Attack : ActionMode.Defend);
              
            // The unit is drawn at the destination, and taps on it feed the double-tap check.
            _unitControl = new UnitControl(Map, _turnBuilder.Game, unit, turnBuilder.CurrentPlayer);
            Map.PositionControl(_unitControl, action.Destination, 1, 1);
            _unitControl.Clicked += OnUnitControlTapped;

            _unitInfoControl = new UnitInfoControl(Screen, TopContainer, unit, false) {RelativePositionInVixels = new Vector2(120, 25)};

            ModeControl.Alignment = TextAlignment.Left;
            // Right-aligns the mode title 110 from the top container's right edge; SetTitle
            // repeats this because the width changes with the text.
            ModeControl.RelativePositionInVixels = new Vector2(TopContainer.WidthInVixels - ModeControl.WidthInVixels - 110, ModeControl.RelativePositionInVixels.Y);
        }

        private void HandleSubmit()
        {
            FireHandler(_action);
        }

        /// <summary>
        /// Only defend mode reacts: taps at 1000 ms and 1250 ms submit if the threshold exceeds 250
        /// ms. The tap time is recorded in every mode, so a tap made before switching to defend can
        /// pair with one after.
        /// </summary>
        private void OnUnitControlTapped(object sender, TimedEventArgs eventArgs)
        {
            if(_mode == ActionMode.Defend)
            {
                if(_lastTapTime.HasValue && 
                    (eventArgs.GameTime.TotalGameTime.Subtract(_lastTapTime.Value).TotalMilliseconds < UIConstants.DoubleTapMilleseconds))
                {
                    HandleSubmit();
                }
            }

            _lastTapTime = eventArgs.GameTime.TotalGameTime;
        }

        public override void HandleCancel()
        {
            FireHandler(null);
        }

        private enum ActionMode
        {
            None, Defend, Attack
        }

        /// <summary>
        /// Repeating the current mode does nothing. Any existing overlay is removed before a new
        /// one is built, so at most one is on the map.
        /// </summary>
        private void SetMode(ActionMode mode)
        {
            if(mode != _mode)
            {
                AttackButton.Pressed = mode == ActionMode.Attack;
                DefendButton.Pressed = mode == ActionMode.Defend;

                RemoveTargetOverlay();

                if(mode == ActionMode.Attack)
                {
                    SetTitle(GetAttackVerb(_unitInfo.AttackType) + " MODE");

                    // The damage set is empty when there are no attack positions.
                    if(_attackPositionsThatDoDamage.Count > 0)
                    {
                        // Each entry into attack mode resets the target to the first damaging
                        // position, discarding any earlier choice.
                        _action.AttackTarget = _attackPositionsThatDoDamage.Positions().First();
                    }

                    _targetOverlay = new SelectAttackTargetOverlay(Map, _turnBuilder.Game, _unit, _action, _attackPositions, _attackPositionsThatDoDamage);
                    // Confirming a target in the overlay submits the action directly, the same as
                    // the submit button.
                    _targetOverlay.TargetConfirmed += (sender, args) => FireHandler(_action);
                }
                else if(mode == ActionMode.Defend)
                {
                    SetTitle("DEFEND MODE");
                    // Clearing the target is what makes the submitted action a defend.
                    _action.AttackTarget = null;
                }

                _mode = mode;
            }
        }

        /// <summary>
        /// Keeps the title right-aligned whenever its text, and so its width, changes.
        /// </summary>
        protected override void SetTitle(string title)
        {
            base.SetTitle(title);
            ModeControl.RelativePositionInVixels = new Vector2(TopContainer.WidthInVixels - ModeControl.WidthInVixels - 110, ModeControl.RelativePositionInVixels.Y);
        }

        /// <summary>
        /// Gives the word shown in the mode title: Heal and Magnet have their own, every other type
        /// shows ATTACK.
        /// </summary>
        private string GetAttackVerb(AttackType attackType)
        {
            switch(attackType)
            {
                case AttackType.Heal:
                    return "HEAL";
                case AttackType.Magnet:
                    return "MAGNET";
                default:
                    return "ATTACK";
            }
        }

        /// <summary>
        /// Chooses the attack button's HUD sprite from the unit's attack type.
        /// </summary>
        private string GetAttackSprite(AttackType attackType)
        {
            switch(attackType)
            {
                case AttackType.Heal:
                    return "Attack_HealIcon";
                case AttackType.Ranged:
                    return "Attack_AttackMeleeIcon";
                case AttackType.Magnet:
                    return "Attack_MagnetIcon";
                default:
                    return "Attack_AttackMeleeIcon";
            }
        }

        private void FireHandler(MoveUnitAction action)
        {
            // The delegate is copied first so a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = MoveComplete;

            if(handler != null)
            {
                handler(this, new MoveEventArgs() { Action = action });
            }
        }

        /// <summary>
        /// The tooltip pairs set a button's tooltip text and highlight, and the hide methods clear
        /// both.
        /// </summary>
        public void ShowAttackTooltip()
        {
            AttackButton.Tooltip = "ATTACK";
            AttackButton.IsHighlighted = true;
        }

        public void HideAttackTooltip()
        {
            AttackButton.Tooltip = null;
            AttackButton.IsHighlighted = false;
        }

        public void ShowDefendToolTip()
        {
            DefendButton.Tooltip = "DEFEND";
            DefendButton.IsHighlighted = true;
        }

        public void HideDefentToolTip()
        {
            DefendButton.Tooltip = null;
            DefendButton.IsHighlighted = false;
        }

        /// <summary>
        /// Removes the controls this class placed on the map outside its own containers: the unit
        /// at the destination and any target overlay.
        /// </summary>
        protected override void RemoveSupplementaryControls()
        {
            _unitControl.RemoveFromVisualTree();
            RemoveTargetOverlay();
        }

        private void RemoveTargetOverlay()
        {
            // The overlay is hidden before it leaves the visual tree; the field is not cleared, so
            // the next call repeats both steps on the same overlay.
            if(_targetOverlay != null)
            {
                _targetOverlay.HideOverlay();
                _targetOverlay.RemoveFromVisualTree();
            }
        }
    }

    public class MoveEventArgs : EventArgs
    {
        public MoveUnitAction Action { get; set; } //This will be null if the user clicked cancel
    }
}

/*
 * Attack-target picker overlay for a unit that is moving and then attacking. It keeps the
 * MoveUnitAction being built and writes the chosen target back into it each time the base class
 * reports a change. ComputeAoE colors each map cell: red inside the area of effect around the
 * current target, green on valid attack positions, and none elsewhere.
 */
using System;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.GameUI
{
    public class SelectAttackTargetOverlay : SelectTargetOverlay
    {
        private readonly MapPositionSet _attackPositions;

        private readonly MoveUnitAction _action;
        private readonly GameData _game;
        private readonly Unit _unit;

        private MapPositionSet _attackAoE;

        public SelectAttackTargetOverlay(MapControl map, GameData game, Unit unit, MoveUnitAction action,
            MapPositionSet attackPositions, MapPositionSet positionsThatDoDamage)
            : base(map, game, attackPositions, positionsThatDoDamage, action.AttackTarget)
        {
            _unit = unit;
            _game = game;
            _action = action;
            _attackPositions = attackPositions;
            // Starts as the map's position set, and it is replaced or cleared on each ComputeAoE
            // call.
            _attackAoE = game.Map.GetPositionSet();
        }

        protected override void ComputeAoE(OverlayColor[,] attackStates)
        {
            if (AttackTarget != null && UnitInfo.HasAoE(_unit.Type))
            {
                // The attack direction is measured from the action's Destination, where the unit
                // stands after moving, not from its current cell. For example, Destination (3,4)
                // and target (5,4) give offsets for direction (2,0).
                var offsets = UnitInfo.GetAttackAoE(_unit.Type, AttackTarget.Value.X - _action.Destination.X,
                    AttackTarget.Value.Y - _action.Destination.Y);
                _attackAoE = AoEUtilities.ApplyAoE(offsets, AttackTarget.Value, _game.Map.Width, _game.Map.Height);
            }
            else
            {
                // With no target, or a unit without area of effect, clearing the set stops earlier
                // red cells from persisting.
                _attackAoE.Clear();
            }

            for (var x = 0; x < _game.Map.Width; x++)
            {
                for (var y = 0; y < _game.Map.Height; y++)
                {
                    // The area-of-effect check comes first, so red overrides green on cells that
                    // are in both sets.
                    if (_attackAoE.Contains(new MapPosition(x, y)))
                    {
                        attackStates[x, y] = OverlayColor.Red;
                    }
                    else if (_attackPositions.Contains(new MapPosition(x, y)))
                    {
                        attackStates[x, y] = OverlayColor.Green;
                    }
                    else
                    {
                        attackStates[x, y] = OverlayColor.None;
                    }
                }
            }
        }

        protected override void OnAttackTargetChanged()
        {
            base.OnAttackTargetChanged();
            _action.AttackTarget = AttackTarget;
        }
    }
}

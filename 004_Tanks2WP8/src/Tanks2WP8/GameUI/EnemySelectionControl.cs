/*
 * Shows a read-only panel for an enemy unit: a unit info card and a map overlay of the places it
 * can reach. The unit's move and attack positions are computed once, in the constructor. The only
 * exit is the DONE button, which raises Closed. Cancel is removed, and HandleCancel does nothing.
 * When the base removes its extra controls, the overlay and the info card are torn down with it.
 */
using System;
using MelneLor.Controls;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;

namespace Tanks2WP8.GameUI
{
	public class EnemySelectionControl : SelectActionControlBase
	{
		private readonly EnemyMovesOverlay _overlay;
		private readonly UnitInfoControl _unitInfoControl;

		public EnemySelectionControl(MapControl map, TurnBuilder turnBuilder, Unit unit)
			: base(map)
		{
			SetTitle("ENEMY INFO");
			SubmitTitle = "DONE";
			SubmitButton.Clicked += (sender, args) =>
			{
				if (Closed != null)
				{
					Closed(this, new EventArgs());
				}
			};

			CancelButton.RemoveFromVisualTree();

			var moves = turnBuilder.Game.Map.GetPositionSet();
			var attacks = turnBuilder.Game.Map.GetPositionSet();
			// Fills the two fresh position sets with the unit's reachable move and attack cells,
			// and the overlay is then built from those sets.
			CombatLogic.GetMovesAndAttackPositions(turnBuilder, unit, attacks, moves);
			_overlay = new EnemyMovesOverlay(map, turnBuilder.Game, attacks, moves);

			_unitInfoControl = new UnitInfoControl(Screen, TopContainer, unit, true)
			{
				RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(120, 25)
			};

			ModeControl.Alignment = TextAlignment.Left;
			// Right-aligns the mode label with a 110-vixel margin while keeping its Y. For
			// example, with a top container 900 wide and a label 200 wide, the label's X is 590.
			ModeControl.RelativePositionInVixels = new Microsoft.Xna.Framework.Vector2(TopContainer.WidthInVixels - ModeControl.WidthInVixels - 110, ModeControl.RelativePositionInVixels.Y);
		}

		public event EventHandler Closed;

		public override void HandleCancel()
		{
		}

		protected override void RemoveSupplementaryControls()
		{
			base.RemoveSupplementaryControls();
			// The overlay is hidden before it leaves the visual tree, so its map colouring is
			// cleared and not left behind.
			_overlay.HideOverlay();
			_overlay.RemoveFromVisualTree();
			_unitInfoControl.RemoveFromVisualTree();
		}
	}
}

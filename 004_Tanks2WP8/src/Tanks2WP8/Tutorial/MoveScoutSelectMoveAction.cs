/*
 * Runs the tutorial step where the player picks the scout's destination. It selects and half-fades
 * the scout standing at (9,1), hides the HUD, and shows a move picker limited to the cells the
 * turn builder reports as reachable, with a "MOVE HERE" highlight on (8,5). Picking (8,5) removes
 * the highlight, hides the picker and sets IsDone. The move is not played here, and the scout
 * control keeps its selected, faded look until MoveScoutAttackAction resets it.
 */
using System;
using Microsoft.Xna.Framework;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2WP8.GameUI;
using Tanks2WP8.Maps;

namespace Tanks2WP8.Tutorial
{
    public class MoveScoutSelectMoveAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "MOVE AND ATTACK";
            context.Dialog.Text = "The green area represents places you can move. Tap the location next to the enemy and then tap NEXT.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout();

            var highlightDestination = new MapPositionHighlighter(context.MapControl, null, "MOVE HERE");
            var destPosition = new MapPosition(8, 5);

            context.MapControl.PositionControl(highlightDestination, destPosition, 1, 1);

            var scoutUnit = context.TurnBuilder.GetUnitByPosition(new MapPosition(9, 1));
            var control = MapControlHelper.FindUnitControl(context.MapControl, scoutUnit.Id);
            // Marks the scout as the unit being moved. This state carries over into the next step.
            control.IsSelected = true;
            control.Opacity = 0.5f;

            // The picker can only offer cells from this set.
            MapPositionSet possibleMoves = context.TurnBuilder.FindPossibleMoves(scoutUnit);
            var selectMoveDestinationControl = new SelectUnitMoveControl("MOVE UNIT", scoutUnit, context.MapControl, context.TurnBuilder.Game, possibleMoves)
            {
                SubmitTitle = "NEXT",
                SelectionSprite = UnitUI.GetUI(scoutUnit.Type, UnitUIMode.Still, true).Sprite
            };

            context.HudControl.GetHideAnimation().Start();
            selectMoveDestinationControl.GetShowAnimation().Start();

            selectMoveDestinationControl.PositionSelected += (sender, args) =>
                                            {
                                                // Position is compared as a nullable, so a null
                                                // position also counts as a wrong choice. Picking
                                                // (8,4), for example, only plays the error sound and
                                                // leaves the picker open.
                                                if (args.Position != destPosition)
                                                {
                                                    MelneLor.Sounds.SoundManager.Instance.PlayEffect("Error");
                                                }
                                                else
                                                {
                                                    // Good job
                                                    highlightDestination.RemoveFromVisualTree();

                                                    selectMoveDestinationControl.GetHideAnimation().Start();
                                                    // Finishing here passes control to
                                                    // MoveScoutAttackAction, which builds the actual
                                                    // move to (8,5).
                                                    IsDone = true;
                                                }
                                            };
        }
    }
}

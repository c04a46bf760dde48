/*
 * Runs the tutorial step where the player, in attack mode, targets the enemy on cell (7,5) with a
 * move of the scout from (9,1) to (8,5). It sets up the dialog, puts an "ATTACK HERE" highlight on
 * the target cell and opens a move-action overlay built around a prepared move action. When the
 * overlay reports a finished move whose attack target is that cell, the step hides the overlay and
 * brings the HUD back. It then plays the move's simulation next to a four-second animation, and on
 * completion applies the action, rebuilds the map controls and sets IsDone. Any other result only
 * plays the error sound.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Units;
using Tanks2Engine.Utilities;
using Tanks2WP8.GameUI;
using Tanks2WP8.Maps;

namespace Tanks2WP8.Tutorial
{
    public class MoveScoutAttackAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "MOVE AND ATTACK";
            context.Dialog.Text = "In Attack Mode, the green area represents places you can attack. Tap the enemy's location, then tap CONFIRM.";
            // Both captions are cleared and no dialog button event is subscribed, so this step can
            // only end through the overlay's MoveComplete handler.
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout();
            context.Dialog.SetRelativePosition(1200f);

            // A highlighter with no sprite, only the label, placed on the target cell as a
            // one-by-one cell control.
            var highlightDestination = new MapPositionHighlighter(context.MapControl, null, "ATTACK HERE");
            var destPosition = new MapPosition(7, 5);

            context.MapControl.PositionControl(highlightDestination, destPosition, 1, 1);
            // The previous select-move step never plays its move, so the scout is still registered
            // at its starting cell (9,1) in the turn builder.
            var scoutUnit = context.TurnBuilder.GetUnitByPosition(new MapPosition(9, 1));
            
            // The destination (8,5) matches the cell the player had to pick in
            // MoveScoutSelectMoveAction, next to the target at (7,5).
            MoveUnitAction action = new MoveUnitAction(new FastRandom().NextInt())
            {
                UnitId = scoutUnit.Id,
                Destination = new MapPosition(8, 5)
            };

            var actionOverlay = new MoveActionSelectionControl(context.MapControl, context.TurnBuilder, action, scoutUnit);
            actionOverlay.GetShowAnimation().Start();
            actionOverlay.ShowAttackTooltip();

            actionOverlay.MoveComplete += (sender, args) =>
                                              {
                                                  var moveAction = args.Action;
                                                  // AttackTarget is nullable. An attack on (7,5)
                                                  // passes; a move with no attack (null) or an attack
                                                  // on any other cell, such as (11,5), falls to the
                                                  // error branch.
                                                  if (moveAction != null && moveAction.AttackTarget != null && moveAction.AttackTarget.Value == destPosition)
                                                  {
                                                      highlightDestination.RemoveFromVisualTree();
                                                      // Undoes the selection and half opacity that
                                                      // MoveScoutSelectMoveAction put on the scout's map
                                                      // control.
                                                      var control = MapControlHelper.FindUnitControl(context.MapControl, scoutUnit.Id);
                                                      control.IsSelected = false;
                                                      control.Opacity = 1;
                                                                
                                                      // Hides the overlay first, then shows the HUD again.
                                                      new SequentialAnimations(
                                                          actionOverlay.GetHideAnimation(), context.HudControl.GetShowAnimation()).Start();

                                                      var simulation = SimulationFactory.GetSimulation(action, context.MapControl, context.TurnBuilder, 0, context.HudControl);
                                                      
                                                        // The tutorial state only changes from this group's
                                                        // Complete event, not when the simulation is
                                                        // created.
                                                        var simulationAndDelay = new AnimationGroup(
                                                          simulation, new Animation(context.Screen, TimeSpan.FromSeconds(4)));
                                                      simulationAndDelay.Complete += (s2, a2) =>
                                                      {
                                                          // The action is applied to the turn builder only
                                                          // after the animations, and the map controls are
                                                          // rebuilt from it so the drawn units match the new
                                                          // state.
                                                          context.TurnBuilder.PlayAction(action);
                                                          MapControlHelper.CreateMapControls(context.MapControl, context.TurnBuilder, 0, context.TurnBuilder.Game);
                                                          IsDone = true;
                                                      };

                                                      actionOverlay.HideAttackTooltip();
                                                      simulationAndDelay.Start();
                                                  }
                                                  else
                                                  {
                                                      // IsDone stays false and the highlight stays in
                                                      // place, so the step keeps waiting for another
                                                      // MoveComplete.
                                                      MelneLor.Sounds.SoundManager.Instance.PlayEffect("Error");
                                                  }
                                              };
        }
    }   
}

/*
 * Runs the capture-a-city step in three stages, each wired up inside the previous stage's event
 * handler. Tapping the "SCOUT" highlight on (8,5) selects the scout and opens a move picker.
 * Picking the city at (6,2) rewrites the dialog text, hides the picker and opens a move-action
 * overlay in defend mode for a move to the city. A finished move with no attack target removes
 * both highlights, restores the scout control, and plays the simulation next to a four-second
 * animation. On completion it applies the action, rebuilds the map controls and sets IsDone.
 */
using System;
using Microsoft.Xna.Framework;
using MelneLor.Animations;
using MelneLor.Controls;
using Tanks2Engine.Actions;
using Tanks2Engine.Maps;
using Tanks2Engine.Utilities;
using Tanks2WP8.Core.Sprites;
using Tanks2WP8.GameUI;
using Tanks2WP8.Maps;

namespace Tanks2WP8.Tutorial
{
    public class MoveScoutToCityAction : ScriptAction
    {
        public override void StartAction(IScriptContext context)
        {
            context.Dialog.Title = "HOW TO WIN";
            context.Dialog.Text = "Some units, like the Scout, can capture cities and barracks. Move your Scout on top of the nearby city and tap NEXT.";
            context.Dialog.PrimaryButtonText = string.Empty;
            context.Dialog.SecondaryButtonText = string.Empty;
            context.Dialog.UpdateLayout();
            context.Dialog.SetRelativePosition(1200f);

            // We should be the scout next to the first enemey
            var highlightScout = new MapPositionHighlighter(context.MapControl, UnitUI.GetUI(Tanks2Engine.Units.UnitType.Scout, UnitUIMode.Still, true).Sprite, "SCOUT");
            // MoveScoutAttackAction played a move to (8,5), so the scout is expected on this cell
            // now.
            var scoutPosition = new MapPosition(8, 5);
            context.MapControl.PositionControl(highlightScout, scoutPosition, 1, 1);

            var cityPosition = new MapPosition(6, 2);
            // The city marker uses the terrain sheet's default city sprite so it matches the tile
            // under it.
            var highlightCity = new MapPositionHighlighter(context.MapControl, SpriteSheet.GetSheet("Terrain").GetSprite("City.Default"), "CITY");
            context.MapControl.PositionControl(highlightCity, cityPosition, 1, 1);

            // Nothing below runs until the scout highlight is tapped. The unit, its control and
            // its possible moves are all looked up inside this handler.
            highlightScout.Clicked += (sender, args) =>
                                          {
                                              // The scout highlight goes away as soon as it is
                                              // tapped; the city highlight stays until the move is
                                              // confirmed.
                                              highlightScout.RemoveFromVisualTree();

                                              var scoutUnit = context.TurnBuilder.GetUnitByPosition(scoutPosition);
                                              var control = MapControlHelper.FindUnitControl(context.MapControl, scoutUnit.Id);
                                              // Same selected, half-faded look as in the
                                              // select-move step. It is reset once the defend move
                                              // completes.
                                              control.IsSelected = true;
                                              control.Opacity = 0.5f;

                                              // Reachable cells are computed from the current turn
                                              // builder, which AdvanceToNextTurn replaced earlier,
                                              // so it is read from the context here.
                                              var possibleMoves = context.TurnBuilder.FindPossibleMoves(scoutUnit);

                                              var selectMoveDestinationControl = new SelectUnitMoveControl("MOVE UNIT", scoutUnit, context.MapControl, context.TurnBuilder.Game, possibleMoves)
                                              {
                                                  SubmitTitle = "NEXT",
                                                  SelectionSprite = UnitUI.GetUI(scoutUnit.Type, UnitUIMode.Still, true).Sprite
                                              };

                                              // Hides the HUD while the picker is shown, the same
                                              // as in MoveScoutSelectMoveAction.
                                              context.HudControl.GetHideAnimation().Start();
                                              selectMoveDestinationControl.GetShowAnimation().Start();

                                              selectMoveDestinationControl.PositionSelected += (s2, a2) =>
                                              {
                                                  // The event args and the nullable position are both
                                                  // checked. Picking (6,2) passes; any other cell,
                                                  // such as (7,2), goes to the error branch.
                                                  if (a2 != null && a2.Position != null && a2.Position.Value == cityPosition)
                                                  {
                                                      // Change the bottom text
                                                      context.Dialog.Text =
                                                          "Your Scout automatically switched to DEFEND MODE because there are no nearby enemy units to attack. Tap CONFIRM to commit your Scout's move and defend action.";
                                                      // The new text needs a layout pass before it shows
                                                      // correctly.
                                                      context.Dialog.UpdateLayout();

                                                      // The picker is hidden before the overlay appears,
                                                      // so only one of them is shown at a time.
                                                      selectMoveDestinationControl.GetHideAnimation().Start();

                                                      // No attack target is set, which fits the defend
                                                      // mode this step expects.
                                                      var action = new MoveUnitAction(new FastRandom().NextInt())
                                                      {
                                                          UnitId = scoutUnit.Id,
                                                          Destination = cityPosition,                                                          
                                                      };

                                                      // The overlay is built around this prepared action
                                                      // and the scout, like the attack overlay in
                                                      // MoveScoutAttackAction.
                                                      var actionOverlay = new MoveActionSelectionControl(context.MapControl, context.TurnBuilder, action, scoutUnit);
                                                      // Shows the defend tooltip rather than the attack
                                                      // one.
                                                      actionOverlay.ShowDefendToolTip();
                                                      actionOverlay.GetShowAnimation().Start();

                                                      // Handles the overlay's MoveComplete event; this is
                                                      // the only place this step can finish.
                                                      actionOverlay.MoveComplete += (s3, a3) =>
                                                                                        {
                                                                                            var moveAction = a3.Action;
                                                                                            // A null AttackTarget means the move was confirmed
                                                                                            // as a defend. A move with an attack target does
                                                                                            // nothing here: no sound, and the step stays open.
                                                                                            if (moveAction != null && moveAction.AttackTarget == null)
                                                                                            {
                                                                                                // Good job
                                                                                                highlightScout.RemoveFromVisualTree();
                                                                                                // Both markers are removed once the move is
                                                                                                // confirmed.
                                                                                                highlightCity.RemoveFromVisualTree();

                                                                                                // Restores the selection and opacity set when the
                                                                                                // scout was tapped.
                                                                                                control.IsSelected = false;
                                                                                                control.Opacity = 1;

                                                                                                // Hides the overlay first, then shows the HUD again.
                                                                                                new SequentialAnimations(
                                                                                                    actionOverlay.GetHideAnimation(), context.HudControl.GetShowAnimation()).Start();

                                                                                                // The simulation is built from the prepared action,
                                                                                                // the same object that is played below.
                                                                                                var simulation = SimulationFactory.GetSimulation(action, context.MapControl, context.TurnBuilder, 0, context.HudControl);

                                                                                                // Completion is driven by this group's Complete
                                                                                                // event, not by the simulation alone.
                                                                                                var simulationAndDelay = new AnimationGroup(
                                                                                                    simulation, new Animation(context.Screen, TimeSpan.FromSeconds(4)));
                                                                                                simulationAndDelay.Complete += (s4, a4) =>
                                                                                                {
                                                                                                    // The action is applied only after the animations,
                                                                                                    // then the map controls are rebuilt so the scout is
                                                                                                    // drawn on the city.
                                                                                                    context.TurnBuilder.PlayAction(action);
                                                                                                    MapControlHelper.CreateMapControls(context.MapControl, context.TurnBuilder, 0, context.TurnBuilder.Game); 
                                                                                                    IsDone = true;
                                                                                                };
                                                                                                // Starting the group is what eventually sets IsDone.
                                                                                                simulationAndDelay.Start();
                                                                                            }
                                                                                        };
                                                  }
                                                  else
                                                  {
                                                      // A wrong cell leaves the picker and highlights open
                                                      // for another try.
                                                      MelneLor.Sounds.SoundManager.Instance.PlayEffect("Error");
                                                  }
                                              };
                                          };
        }
    }
}
